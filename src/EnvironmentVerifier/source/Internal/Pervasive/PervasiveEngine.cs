/*
 * Describes one installed engine of a given PervasiveEngineType and reads and writes its
 * configuration settings through the native DTI library. The constructor checks the installation
 * against the local-machine registry and the engine binary under the install directory's bin
 * folder. It throws PervasiveEngineInvalidInstallationException at the first missing piece and
 * takes the version from that binary's file version. LoadSettings opens a DTI session, walks the
 * categories and their settings, and caches typed setting objects both in a category list and in a
 * map by setting ID; SettingCategories and GetSetting read those caches, so LoadSettings must run
 * first. UpdateSettingValue opens its own session to write one setting back, and every session
 * that starts is closed with PvStop in a finally block. Per-type properties supply license counts,
 * license keys and the setting IDs callers look up.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Sage.Data.CRE;
using System.Diagnostics;
using System.Collections.ObjectModel;
#endregion

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// This class represents a Pervasive Engine installed on the target machine.
    /// </summary>
    internal sealed class PervasiveEngine
    {
        #region Private fields

        /// <summary>
        /// Fixed in the constructor; it selects the registry subkey, the engine file name and every
        /// per-type value returned by the properties below.
        /// </summary>
        private PervasiveEngineType _engineType;
        /// <summary>
        /// Read from the registry, from a different value name for Server64Bit; the constructor
        /// throws if it is missing or names no existing directory.
        /// </summary>
        private String _installDir;
        /// <summary>
        /// These three are copied from the same registry key; the (String) cast leaves each null
        /// when its value is absent.
        /// </summary>
        private String _systemDir;
        private String _FtfPatches;
        private String _versionLevel;
        /// <summary>
        /// Parsed from the engine binary's FileVersion string, not from the registry's version
        /// level.
        /// </summary>
        private Version _version;
        /// <summary>
        /// Null until LoadSettings succeeds; LoadSettings uses that null as its load-once test and
        /// puts it back to null when the session fails to start, so a later call retries.
        /// </summary>
        private List<PervasiveEngineSettingCategory> _settingCategories;
        /// <summary>
        /// Created at declaration rather than in LoadSettings, so GetSetting called before loading
        /// finds nothing and returns null instead of throwing.
        /// </summary>
        private Dictionary<uint, PervasiveEngineSetting> _settingsById = new Dictionary<uint, PervasiveEngineSetting>();

        #endregion

        #region Public constructor

        /// <exception cref="ArgumentException">engineType was 
        /// <see cref="PervasiveEngineType.None"/></exception> 
        public PervasiveEngine(PervasiveEngineType engineType)
        {
            // None has no case in the subkey, file name or license switches, so it is rejected
            // before any registry access.
            if (engineType == PervasiveEngineType.None)
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    Constants.InvalidValueForParameterFormat,
                        engineType.ToString()), Constants.EngineTypeParameter);
            }

            _engineType = engineType;

            // Opened read-only (false); OpenSubKey returns null rather than throwing when the key
            // is missing, which the next check turns into an installation exception. The using
            // block disposes the key once the values are copied out.
            using (RegistryKey engineKey = Registry.LocalMachine.OpenSubKey(
                LocalMachineSubKeyForEngineType(_engineType), false))
            {
                if (engineKey == null)
                {
                    throw new PervasiveEngineInvalidInstallationException(_engineType,
                        String.Format(CultureInfo.CurrentCulture,
                        Strings.PervasiveRegistryNotFound,
                            LocalMachineSubKeyForEngineType(_engineType)));
                }

                // The 64-bit server stores its install path under its own value name; Server and
                // Workgroup share Constants.InstallDir.
                if (engineType == PervasiveEngineType.Server64Bit)
                {
                    _installDir = (String)engineKey.GetValue(Constants.InstallDir64Bit);
                }
                else
                {
                    _installDir = (String)engineKey.GetValue(Constants.InstallDir);
                }
                // A direct (String) cast: a missing value gives null, but a value stored as a
                // non-string kind would throw InvalidCastException.
                _systemDir = (String)engineKey.GetValue(Constants.SystemDir);
                _FtfPatches = (String)engineKey.GetValue(Constants.AppliedFTFPatches);
                _versionLevel = (String)engineKey.GetValue(Constants.VersionLevel);
            }

            if (_installDir == null)
            {
                throw new PervasiveEngineInvalidInstallationException(_engineType,
                    String.Format(CultureInfo.CurrentCulture,
                    Strings.PervasiveRegistryValueNotFound,
                        Constants.InstallDir, LocalMachineSubKeyForEngineType(_engineType)));
            }

            // Directory.Exists is false for a missing path and also for a path that names a file.
            if (!Directory.Exists(_installDir))
            {
                throw new PervasiveEngineInvalidInstallationException(_engineType,
                    String.Format(CultureInfo.CurrentCulture,
                    Strings.PervasiveInstalDirNotFound,
                        _installDir));
            }

            // Builds installDir, Constants.Bin and the per-type file name into one path, e.g. an
            // install dir of C:\Engine gives C:\Engine joined with Constants.Bin and then the
            // engine file name; each Path.Combine call joins two parts.
            string engineFilePath = Path.Combine(Path.Combine(_installDir, Constants.Bin),
                EngineFileNameForEngineType(EngineType));

            // File.Exists is false for a missing file, a directory, or a path it cannot access,
            // and each of these is reported as an invalid installation.
            if (!File.Exists(engineFilePath))
            {
                throw new PervasiveEngineInvalidInstallationException(_engineType,
                    String.Format(CultureInfo.CurrentCulture,
                    Strings.PervasiveEngineNotFound,
                        engineFilePath));
            }

            FileVersionInfo engineInfo = FileVersionInfo.GetVersionInfo(engineFilePath);
            _version = new Version(engineInfo.FileVersion);
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Determines whether a configuration for the specified engine type exists in the
        /// registry. Note that this method performs no checking as to whether the
        /// configuration is valid.
        /// </summary>
        /// <exception cref="ArgumentException">engineType was 
        /// <see cref="PervasiveEngineType.None"/></exception> 
        public static bool EngineConfigurationExists(PervasiveEngineType engineType)
        {
            // Same guard as the constructor, so None never reaches the subkey lookup.
            if (engineType == PervasiveEngineType.None)
            {
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture,
                    Constants.InvalidValueForParameterFormat,
                        engineType.ToString()), Constants.EngineTypeParameter);
            }

            bool installedPervasive = false;
            // Only the key and, for Server64Bit, one flag value are checked; the install directory
            // and engine file are not inspected, unlike the constructor.
            using (RegistryKey engineKey = Registry.LocalMachine.OpenSubKey(
                LocalMachineSubKeyForEngineType(engineType), false))
            {
                if (engineKey != null)
                {
                    // GetValue's string.Empty default makes a missing flag value compare unequal,
                    // so the method returns false.
                    if (engineType == PervasiveEngineType.Server64Bit)
                    {
                        string installed = engineKey.GetValue(Constants.PervasiveServer64BitEngineValue, string.Empty).ToString();
                        // Exact, case-sensitive comparison: "yes", or a DWORD 1 that ToString
                        // turns into "1", both count as not installed.
                        if (installed == "YES")
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // For Server and Workgroup an existing key alone counts as installed.
                        installedPervasive = true;
                    }
                }
            }

            return installedPervasive;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Set once in the constructor and never None.
        /// </summary>
        public PervasiveEngineType EngineType
        {
            get
            {
                return _engineType;
            }
        }

        public Version Version
        {
            get
            {
                return _version;
            }
        }

        /// <summary>
        /// Returns the number of licenses normally required for the Sage 300 Server based on
        /// the type of Pervasive Engine.
        /// </summary>
        public UInt32 RequiredLicenseCount
        {
            get
            {
                // Starts at 0, so any engine type not listed in the switch reports no required
                // licenses.
                uint locks = 0;
                switch (EngineType)
                {
                    // Both server types need the same 200 licenses; Workgroup needs 5.
                    case PervasiveEngineType.Server64Bit:
                        locks = 200;
                        break;
                    case PervasiveEngineType.Server:
                        locks = 200;
                        break;
                    case PervasiveEngineType.Workgroup:
                        locks = 5;
                        break;
                }

                return locks;
            }
        }

        /// <summary>
        /// Stored in the registry as an inverted DWORD: 0 means remote administration is allowed,
        /// any other value means it is not.
        /// </summary>
        public bool AllowRemoteAdministration
        {
            get
            {
                // Stays false when the utilities key or the value is missing.
                bool allowRemoteAdministration = false;
                using (RegistryKey pervasiveUtilityKey = Registry.LocalMachine.OpenSubKey(
                    Constants.PervasiveUtilitiesSubKey, false))
                {
                    if (pervasiveUtilityKey != null)
                    {
                        object pvSecurityKeyValue = pervasiveUtilityKey.GetValue(
                            Constants.PervasiveRemoteSecurityKeyName);
                        if (pvSecurityKeyValue != null)
                        {
                            // The unboxing cast expects a DWORD; e.g. a stored 0 gives true and a
                            // stored 1 gives false.
                            allowRemoteAdministration = (int)pvSecurityKeyValue == 0;
                        }
                    }
                }

                return allowRemoteAdministration;
            }
            set
            {
                // Opened writable (true); when the key does not exist OpenSubKey returns null and
                // nothing is written, and no key is created.
                using (RegistryKey pervasiveUtilityKey = Registry.LocalMachine.OpenSubKey(
                    Constants.PervasiveUtilitiesSubKey, true))
                {
                    try
                    {
                        if (pervasiveUtilityKey != null)
                        {
                            // Writes 0 for true and 1 for false, the inverse mapping the getter
                            // tests for.
                            pervasiveUtilityKey.SetValue(Constants.PervasiveRemoteSecurityKeyName,
                                value ? 0 : 1,
                                    RegistryValueKind.DWord);
                        }
                    }
                    catch (Exception)
                    {
                        // intentionally suppressed.
                        // This solution runs during the installation of Sage 300. 
                        // Candidates for permissions errors in this method are adding the Pervasive Utility key value, 
                        // but since Sage 300 has been tested thoroughly on 64 bit operating systems, 
                        // the only scenario that I could think was to have Read Only Registry.
                        // In this case under 64 bit operating systems,
                        // Pervasive 32 bit engine is installed in Wow64 node and this would be a harmless error even if it happens.
                        // suppressing the error will prevent the installation being blocked due to this suppressible error.
                    }
                }
            }
        }

        /// <summary>
        /// Returns the directory the constructor checked for existence.
        /// </summary>
        public String InstallDir
        {
            get
            {
                return _installDir;
            }
        }

        /// <summary>
        /// Both server types share one key; an unlisted type returns String.Empty.
        /// </summary>
        public String LicenseKey
        {
            get
            {
                String licenseKey = String.Empty;
                switch (EngineType)
                {
                    case PervasiveEngineType.Server64Bit:
                        licenseKey = Constants.ServerEngineLicenseKey;
                        break;
                    case PervasiveEngineType.Server:
                        licenseKey = Constants.ServerEngineLicenseKey;
                        break;
                    case PervasiveEngineType.Workgroup:
                        licenseKey = Constants.WorkgroupEngineLicenseKey;
                        break;
                }

                return licenseKey;
            }
        }

        /// <summary>
        /// The same ID for every engine type; pass it to GetSetting after LoadSettings to find the
        /// setting object.
        /// </summary>
        public UInt32 EmbeddedSpacesSettingID
        {
            get
            {
                // Note that the Embedded Spaces setting has a different ID
                // in Pervasive 8.7.8 compared to the IDs in older versions.
                // New installations of Pervasive 8.7.8 (or updgrades) will not
                // have embedded spaces enabled by default.
                return 91;
            }
        }

        /// <summary>
        /// A setting ID for GetSetting: both server types use 50 and Workgroup uses 97; an unlisted
        /// type gives 0, which matches only a setting whose ID is 0.
        /// </summary>
        public UInt32 CreateFileVersionSettingID
        {
            get
            {
                UInt32 creatFileVersion = 0;
                switch (EngineType)
                {
                    case PervasiveEngineType.Server64Bit:
                        creatFileVersion = 50;
                        break;
                    case PervasiveEngineType.Server:
                        creatFileVersion = 50;
                        break;
                    case PervasiveEngineType.Workgroup:
                        creatFileVersion = 97;
                        break;
                }

                return creatFileVersion;
            }
        }

        /// <summary>
        /// A setting ID for GetSetting: 200 for both server types, 202 for Workgroup, 0 for an
        /// unlisted type.
        /// </summary>
        public UInt32 MaxMicroKernelMemoryUsageSettingID
        {
            get
            {
                UInt32 maxMicroKernelMemoryUsage = 0;
                switch (EngineType)
                {
                    case PervasiveEngineType.Server64Bit:
                        maxMicroKernelMemoryUsage = 200;
                        break;
                    case PervasiveEngineType.Server: 
                        maxMicroKernelMemoryUsage = 200; 
                        break;
                    case PervasiveEngineType.Workgroup: 
                        maxMicroKernelMemoryUsage = 202; 
                        break;
                }

                return maxMicroKernelMemoryUsage;
            }
        }

        #endregion

        #region Public methods

        /// <exception cref="PervasiveDTIException"></exception>
        public void LoadSettings()
        {
            // The settings are a property that supports lazy evaluation. Load
            // them only once and assume they don't change in the lifetime of this
            // object.
            if (_settingCategories != null)
            {
                return;
            }

            // An empty list is assigned before the session starts, so a load that finds zero
            // categories still counts as loaded and is not repeated. Categories and settings whose
            // calls fail are left out silently; only a failed PvStart raises an exception.
            _settingCategories = new List<PervasiveEngineSettingCategory>();

            // P_E_FAIL is only a placeholder until PvStart's own code replaces it; that code is
            // what the exception below carries as ResultCode.
            Int16 callResult = P_E_FAIL;

            // the settings can be loaded from the server engine regardless of the
            // client/server setting for this particular instance. Hence we use
            // P_LOCAL_DB_CONNECTION to load the settings.
            if ((callResult = NativeMethods.PvStart(0)) ==
                P_OK)
            {
                // Pairs every successful PvStart with a PvStop, even when a marshaling call or a
                // duplicate setting ID throws.
                try
                {
                    // Passed to every DTI call in this load in place of a handle from a connect
                    // call.
                    uint hConnection = P_LOCAL_DB_CONNECTION;

                    uint numCategories = 0;
                    // The count sizes the buffer; if this call fails the list stays empty and no
                    // exception is raised.
                    if (NativeMethods.PvGetCategoryListCount(hConnection, ref numCategories) ==
                        P_OK)
                    {
                        // Four bytes per category ID, matching the int[] copy below; e.g. 6
                        // categories need a 24-byte buffer.
                        IntPtr categoriesListPtr = Marshal.AllocHGlobal(4 * Convert.ToInt32(numCategories));
                        try
                        {
                            // numCategories is passed by ref, so the array and copy below use
                            // whatever count this call leaves in it.
                            if (NativeMethods.PvGetCategoryList(hConnection,
                                ref numCategories, categoriesListPtr) == P_OK)
                            {
                                int[] categoryIDs = new int[numCategories];
                                // Copies the IDs into managed memory before the finally block
                                // frees the unmanaged buffer.
                                Marshal.Copy(categoriesListPtr, categoryIDs, 0, Convert.ToInt32(numCategories));

                                foreach (int categoryID in categoryIDs)
                                {
                                    // Convert.ToUInt32 throws OverflowException for a negative ID,
                                    // which ends the load after PvStop runs.
                                    uint id = Convert.ToUInt32(categoryID);
                                    PVCATEGORYINFO catInfo = new PVCATEGORYINFO();

                                    // A category whose info call fails is skipped without a
                                    // placeholder.
                                    if (NativeMethods.PvGetCategoryInfo(hConnection, id,
                                        ref catInfo) == P_OK)
                                    {
                                        PervasiveEngineSettingCategory settingCategory =
                                            new PervasiveEngineSettingCategory(id, catInfo.cName);

                                        // Added to the list before its settings are filled;
                                        // AddSettingsToCategory fills this same object and also
                                        // indexes each setting in _settingsById.
                                        _settingCategories.Add(settingCategory);
                                        AddSettingsToCategory(hConnection, id, settingCategory);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Freed in finally so the buffer is released even if the copy or the
                            // settings load throws.
                            Marshal.FreeHGlobal(categoriesListPtr);
                            categoriesListPtr = IntPtr.Zero;
                        }
                    }
                }
                finally
                {
                    int reserved = 0;
                    // PvStop's return code is ignored, so a failed stop cannot change the outcome
                    // of the load.
                    NativeMethods.PvStop(ref reserved);
                }
            }
            else
            {
                // Reset to null so the object does not look loaded and the next LoadSettings call
                // retries PvStart.
                _settingCategories = null;
                // Carries PvStart's return code and Constants.PvStart as the failing call, along
                // with a message and a resolution.
                throw new PervasiveDTIException(callResult,
                    Constants.PvStart,
                    Strings.UnableToStartDTISession,
                    Strings.ReinstallPervasiveResolution);
            }
        }

        /// <summary>
        /// NOTE: Be sure to call <see cref="LoadSettings"/> before accessing
        /// the categories collection.
        /// </summary>
        public ReadOnlyCollection<PervasiveEngineSettingCategory> SettingCategories
        {
            get
            {
                // AsReadOnly wraps the cached list without copying it; before a successful
                // LoadSettings the list is null, so this must not be read earlier.
                return _settingCategories.AsReadOnly();
            }
        }

        /// <summary>
        /// NOTE: Be sure to call <see cref="LoadSettings"/> before accessing
        /// the setting.
        /// </summary>
        public PervasiveEngineSetting GetSetting(UInt32 settingID)
        {
            PervasiveEngineSetting setting = null;
            // Returns null both for an ID the engine did not report and for any ID before
            // LoadSettings has filled the map.
            if (_settingsById.ContainsKey(settingID))
            {
                setting = _settingsById[settingID];
            }

            return setting;
        }


        /// <summary>
        /// Writes one setting's value as the engine's current value in its own PvStart/PvStop
        /// session, independent of LoadSettings; nothing is read back from the engine afterwards.
        /// Returns true when the set call returns P_OK and false for any other DTI code; only a
        /// failure to start the session throws PervasiveDTIException.
        /// </summary>
        public bool UpdateSettingValue(PervasiveEngineSetting setting)
        {
            // Reassigned by PvStart and then by the set call, so the final comparison sees the set
            // call's code.
            Int16 callResult = P_E_FAIL;

            // We must pass the P_LOCAL_DB_CONNECTION as hConnection. If we start a server
            // connection and we are currently a client, we will actually set the client
            // setting instead which is not what we want. The P_LOCAL_DB_CONNECTION will
            // connect to the server regardless.
            if ((callResult = NativeMethods.PvStart(0)) ==
                P_OK)
            {
                try
                {
                    uint hConnection = P_LOCAL_DB_CONNECTION;

                    // Dispatches on the setting's declared kind and casts with as to the subclass
                    // for that kind; the five cases cover every PVSETTINGENUM member.
                    switch (setting.SettingKind)
                    {
                        case PVSETTINGENUM.PVSETTING_BOOLEAN:
                            // Convert.ToInt16 maps true to 1 and false to 0 for the native
                            // boolean.
                            callResult = NativeMethods.PvSetBooleanValue(hConnection, setting.ID,
                                Convert.ToInt16((setting as PervasiveEngineBooleanSetting).Value),
                                PVDATA_CURRENT);
                            break;
                        case PVSETTINGENUM.PVSETTING_LONG:
                            callResult = NativeMethods.PvSetLongValue(hConnection, setting.ID,
                                (setting as PervasiveEngineInt32Setting).Value,
                                PVDATA_CURRENT);
                            break;
                        case PVSETTINGENUM.PVSETTING_MULTI_SEL:
                            // Selected codes are held as uint but the native call takes 32-bit
                            // ints, so each is converted and copied into a buffer of 4 bytes per
                            // item; e.g. codes {1, 4} become an 8-byte buffer with numItems 2.
                            // Convert.ToInt32 throws OverflowException for a code above
                            // Int32.MaxValue.
                            PervasiveEngineMultiSelectionSetting multiSelect = setting as PervasiveEngineMultiSelectionSetting;
                            int count = multiSelect.Value.Count;
                            IntPtr multiSelIntArrayPtr = Marshal.AllocHGlobal(4 * count);
                            try
                            {
                                Marshal.Copy(multiSelect.Value.ConvertAll<int>(
                                    delegate(uint value){return Convert.ToInt32(value);}).ToArray(), 0, multiSelIntArrayPtr, count);
                                callResult = NativeMethods.PvSetSelectionValue(hConnection, setting.ID,
                                    Convert.ToUInt32(count), multiSelIntArrayPtr,
                                    PVDATA_CURRENT);
                            }
                            finally
                            {
                                // Freed in finally whether or not the copy or the native call
                                // throws.
                                Marshal.FreeHGlobal(multiSelIntArrayPtr);
                                multiSelIntArrayPtr = IntPtr.Zero;
                            }

                            break;
                        case PVSETTINGENUM.PVSETTING_SINGLE_SEL:
                            // A single selection goes through the same PvSetSelectionValue call as
                            // a multi-selection, using a one-item array of 4 bytes.
                            const int selectionValuesCount = 1;
                            int[] selectionValues = new int[selectionValuesCount];
                            selectionValues[0] = Convert.ToInt32((setting as PervasiveEngineSingleSelectionSetting).Value);
                            IntPtr singleSelIntArrayPtr = Marshal.AllocHGlobal(4 * selectionValuesCount);
                            try
                            {
                                Marshal.Copy(selectionValues, 0, singleSelIntArrayPtr, selectionValuesCount);
                                callResult = NativeMethods.PvSetSelectionValue(hConnection, setting.ID,
                                    Convert.ToUInt32(selectionValuesCount), singleSelIntArrayPtr,
                                        PVDATA_CURRENT);
                            }
                            finally
                            {
                                Marshal.FreeHGlobal(singleSelIntArrayPtr);
                                singleSelIntArrayPtr = IntPtr.Zero;
                            }

                            break;
                        case PVSETTINGENUM.PVSETTING_STRING:
                            // The string is marshaled under DllImport's default ANSI rules, since
                            // no CharSet is given on this import.
                            callResult = NativeMethods.PvSetStringValue(hConnection, setting.ID,
                                (setting as PervasiveEngineStringSetting).Value,
                                PVDATA_CURRENT);
                            break;
                    }
                }
                finally
                {
                    int reserved = 0;
                    // Ends the session whether or not the write succeeded; the set call's code
                    // stays in callResult for the return.
                    NativeMethods.PvStop(ref reserved);
                }
            }
            else
            {
                throw new PervasiveDTIException(callResult,
                    Constants.PvStart,
                    Strings.UnableToStartDTISession,
                    Strings.ReinstallPervasiveResolution);
            }

            return (callResult == P_OK);
        }

        /// <summary>
        /// This method attempts to start the <see cref="EngineType"/> engine.
        /// There is typically no reason for the caller to do this since Business Views
        /// deal with this automatically, and the Pervasive utilities such as setmgr.exe
        /// or ctrlcent.exe don't (yet) have a way to make this call.
        /// </summary>
        public void Start()
        {
            // Differs from Restart only in the flag passed; EngineType is not passed to the
            // starter.
            PervasiveEngineStarter.Start(false);
        }

        /// <summary>
        /// This method attempts to restart the <see cref="EngineType"/> engine. This
        /// is useful when you've modified the settings and want them to take effect
        /// such as when changing between client/server mode.
        /// </summary>
        public void Restart()
        {
            // Nothing here reloads cached settings, and LoadSettings loads only once per instance,
            // so reading values after a restart needs a new PervasiveEngine.
            PervasiveEngineStarter.Start(true);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// P/Invoke declarations for the DTI library; a nested type with no modifier is private to
        /// PervasiveEngine. Each function returns an Int16 status compared against P_OK, and
        /// results come back through ref parameters, caller-allocated IntPtr buffers or
        /// StringBuilder buffers.
        /// </summary>
        static class NativeMethods
        {

            /// <summary>
            /// PvStart and PvStop bracket each group of calls in this class; the argument is passed
            /// as 0.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvStart")]
            public static extern Int16 PvStart(int reserved);

            [DllImport(W3DBAV78DLL, EntryPoint="PvStop")]
            public static extern Int16 PvStop(ref int preserved);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetCategoryListCount")]
            public static extern Int16 PvGetCategoryListCount(UInt32 hConnection, ref UInt32 pListCount);

            /// <summary>
            /// pCategoriesList must point at caller-allocated memory of 4 bytes per category, and
            /// pNumCategories is both input and output.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetCategoryList")]
            public static extern Int16 PvGetCategoryList(UInt32 hConnection, ref UInt32 pNumCategories, IntPtr pCategoriesList);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetCategoryInfo")]
            public static extern Int16 PvGetCategoryInfo(UInt32 hConnection, UInt32 categoryID, ref PVCATEGORYINFO pCatInfo);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSettingListCount")]
            public static extern Int16 PvGetSettingListCount(UInt32 hConnection, UInt32 categoryID, ref UInt32 pListSettings);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSettingList")]
            public static extern Int16 PvGetSettingList(UInt32 hConnection, UInt32 categoryID, ref UInt32 pNumSettings, IntPtr pSettingList);

            /// <summary>
            /// Fills a PVSETTINGINFO whose managed layout must match the native struct field for
            /// field.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSettingInfo")]
            public static extern Int16 PvGetSettingInfo(UInt32 hConnection, UInt32 settingID, ref PVSETTINGINFO pSettingInfo);

            /// <summary>
            /// whichData selects which copy of a value to read or write; every call in this class
            /// passes PVDATA_CURRENT.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetBooleanValue")]
            public static extern Int16 PvGetBooleanValue(UInt32 hConnection, UInt32 settingID,
                ref Int16 pValue, Int16 whichData);

            [DllImport(W3DBAV78DLL, EntryPoint="PvSetBooleanValue")]
            public static extern Int16 PvSetBooleanValue(UInt32 hConnection, UInt32 settingID, Int16 newValue, Int16 whichData);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetLongValue")]
            public static extern Int16 PvGetLongValue(UInt32 hConnection, UInt32 settingID, ref Int32 pValue,
                Int16 whichData);
            
            [DllImport(W3DBAV78DLL, EntryPoint="PvSetLongValue")]
            public static extern Int16 PvSetLongValue(UInt32 hConnection, UInt32 settingID, Int32 newValue, Int16 whichData);

            /// <summary>
            /// Used as a size query before PvGetStringValue, whose StringBuilder gets that capacity
            /// and whose pBufSize is passed by ref.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetStringValueSize")]
            public static extern Int16 PvGetStringValueSize(UInt32 hConnection, UInt32 settingID, ref UInt32 pBufSize, Int16 whichData);

            /// <summary>
            /// A StringBuilder argument is marshaled as a writable ANSI buffer sized by its
            /// capacity.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetStringValue")]
                public static extern Int16 PvGetStringValue(UInt32 hConnection, UInt32 settingID, ref UInt32 pBufSize, StringBuilder value, Int16 whichData);

            [DllImport(W3DBAV78DLL, EntryPoint="PvSetStringValue")]
            public static extern Int16 PvSetStringValue(UInt32 hConnection, UInt32 settingID, String newValue,
                Int16 whichData);

            /// <summary>
            /// Gives the count used to size the buffer for PvGetAllPossibleSelections.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvCountSelectionItems")]
            public static extern Int16 PvCountSelectionItems(UInt32 hConnection, UInt32 settingID, ref UInt32 pNumItems);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetAllPossibleSelections")]
            public static extern Int16 PvGetAllPossibleSelections(UInt32 hConnection, UInt32 settingID,
                ref UInt32 pNumItems, IntPtr pSelectionList);

            /// <summary>
            /// Returns the currently selected codes; pNumItems is in/out, and GetSelectionValue
            /// treats P_E_BUFFER_TOO_SMALL from this call as the signal to retry with a larger
            /// buffer.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSelectionValue")]
            public static extern Int16 PvGetSelectionValue(UInt32 hConnection, UInt32 settingID,
                ref UInt32 pNumItems, IntPtr pValue, Int16 whichData);
            
            [DllImport(W3DBAV78DLL, EntryPoint="PvSetSelectionValue")]
            public static extern Int16 PvSetSelectionValue(UInt32 hConnection, UInt32 settingID,
                UInt32 numItems, IntPtr pValue, Int16 whichData);

            /// <summary>
            /// selection receives a value from PvGetAllPossibleSelections; the size returned here
            /// sets the StringBuilder capacity for PvGetSelectionString.
            /// </summary>
            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSelectionStringSize")]
            public static extern Int16 PvGetSelectionStringSize(UInt32 hConnection, UInt32 settingID,
                UInt32 selection, ref UInt32 pBufSize);

            [DllImport(W3DBAV78DLL, EntryPoint="PvGetSelectionString")]
            public static extern Int16 PvGetSelectionString(UInt32 hConnection, UInt32 settingID, UInt32 selection,
                ref UInt32 pBufSize, StringBuilder value);

            /// <summary>
            /// Loaded through the normal Windows DLL search on the first DTI call; a missing
            /// library surfaces as DllNotFoundException from that call, which in both session
            /// methods is PvStart.
            /// </summary>
            private const string W3DBAV78DLL = "W3DBAV78.DLL";
        }

        /// <summary>
        /// P_OK marks success, P_E_BUFFER_TOO_SMALL drives the resize in GetSelectionValue, and
        /// P_E_FAIL is the initial value before any call returns.
        /// </summary>
        private const Int16 P_OK = 0;
        private const Int16 P_E_BUFFER_TOO_SMALL = 7003;
        private const Int16 P_E_FAIL = 7004;

        /// <summary>
        /// Equal to UInt32.MaxValue; passed as hConnection to every DTI call in this class.
        /// </summary>
        private const UInt32 P_LOCAL_DB_CONNECTION = 0xFFFFFFFF;

        // whichData parameters (like DEFAULT/CURRENT/PERSISTENT settings)
        private const Int16 PVDATA_DEFAULT = 1;
        /// <summary>
        /// PVDATA_CURRENT is the only one of these passed to any call.
        /// </summary>
        private const Int16 PVDATA_CURRENT = 2;
        private const Int16 PVDATA_PERSISTENT = 4;
        private const Int16 PVSETTING_CLIENT = 0;
        private const Int16 PVSETTING_SERVER = 1;

        /// <summary>
        /// Values must match the native type codes because PVSETTINGINFO.sType is marshaled
        /// straight into this enum; UpdateSettingValue also compares setting.SettingKind against
        /// these members.
        /// </summary>
        public enum PVSETTINGENUM
        {
            PVSETTING_BOOLEAN = 0,
            PVSETTING_LONG = 1,
            PVSETTING_STRING = 2,
            PVSETTING_SINGLE_SEL = 3,
            PVSETTING_MULTI_SEL = 4,
        };

        /// <summary>
        /// Marshaled as a 4-byte int inside PVSETTINGINFO, so its numbering must match the native
        /// codes.
        /// </summary>
        private enum PVRANKENUM
        {
            PVRANK_NORMAL = 0,
            PVRANK_ADVANCED = 1,
        };

        /// <summary>
        /// Sequential layout with ANSI characters, so fields are copied in declaration order; cName
        /// is an inline 255-byte array holding at most 254 characters plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
        private struct PVCATEGORYINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string cName;
            public UInt32 numOfSettings;
        } //PVCATEGORYINFO;

        /// <summary>
        /// sType and sRank are int-sized enums; Pack=8 lets the marshaler pad after the 255-byte
        /// name so sRank starts on a 4-byte boundary (4 + 255 bytes, then 1 byte of padding).
        /// Reordering or resizing any field would shift every field after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
        private struct PVSETTINGINFO
        {
            public PVSETTINGENUM sType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string sName;
            public PVRANKENUM sRank;
            public Int16 sClientServer;
        } //PVSETTINGINFO

        /// <summary>
        /// Same count, allocate, fetch and copy pattern as the category list in LoadSettings,
        /// applied to one category. Settings that come back null are left out; each kept setting
        /// goes into both the category and _settingsById. Dictionary.Add throws ArgumentException
        /// if two categories report the same setting ID, and that exception leaves LoadSettings
        /// after PvStop runs.
        /// </summary>
        private void AddSettingsToCategory(UInt32 hConnection, UInt32 categoryID,
            PervasiveEngineSettingCategory settingCategory)
        {
            uint numSettings = 0;
            if (NativeMethods.PvGetSettingListCount(hConnection, categoryID, ref numSettings) ==
                P_OK)
            {
                // Four bytes per setting ID; e.g. 10 settings need a 40-byte buffer, copied into
                // int[10] below.
                IntPtr settingsListPtr = Marshal.AllocHGlobal(4 * Convert.ToInt32(numSettings));
                try
                {
                    if (NativeMethods.PvGetSettingList(hConnection, categoryID, ref numSettings, settingsListPtr) ==
                        P_OK)
                    {
                        int[] settingIDs = new int[numSettings];
                        Marshal.Copy(settingsListPtr, settingIDs, 0, Convert.ToInt32(numSettings));

                        foreach (int settingID in settingIDs)
                        {
                            PervasiveEngineSetting setting = CreateSettingObject(hConnection, settingID);
                            if (setting != null)
                            {
                                settingCategory.Add(setting);
                                _settingsById.Add(setting.ID, setting);
                            }
                        }
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(settingsListPtr);
                    settingsListPtr = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Reads the setting's type and name, then its current value with the getter for that type,
        /// and builds the matching setting subclass. Returns null when the info call or any value
        /// read fails, so one unreadable setting does not stop the load.
        /// </summary>
        private static PervasiveEngineSetting CreateSettingObject(uint hConnection, int settingIDAsInt32)
        {
            PervasiveEngineSetting setting = null;
            uint settingID = Convert.ToUInt32(settingIDAsInt32);

            PVSETTINGINFO settingInfo = new PVSETTINGINFO();

            if (NativeMethods.PvGetSettingInfo(hConnection, settingID, ref settingInfo) == P_OK)
            {
                switch (settingInfo.sType)
                {
                    case PVSETTINGENUM.PVSETTING_BOOLEAN:
                        short valueBoolean = 0;
                        if (NativeMethods.PvGetBooleanValue(hConnection,
                            settingID, ref valueBoolean,PVDATA_CURRENT) == P_OK)
                        {
                            // Convert.ToBoolean treats any nonzero short as true, e.g. 1 or -1.
                            setting = new PervasiveEngineBooleanSetting(settingID, settingInfo.sName,
                                Convert.ToBoolean(valueBoolean));
                        }
                        break;
                    case PVSETTINGENUM.PVSETTING_LONG:
                        int valueLong = 0;
                        if (NativeMethods.PvGetLongValue(hConnection,
                            settingID, ref valueLong,PVDATA_CURRENT) == P_OK)
                        {
                            setting = new PervasiveEngineInt32Setting(settingID, settingInfo.sName, valueLong);
                        }
                        break;
                    // Both selection kinds need the full code-to-name map and the current
                    // selection; && skips the second read when the first fails.
                    case PVSETTINGENUM.PVSETTING_MULTI_SEL:
                        Dictionary<uint, string> allItems;
                        List<uint> selectionValue;
                        if (GetAllSelectionItems(hConnection, settingID, out allItems) &&
                            GetSelectionValue(hConnection, settingID, out selectionValue))
                        {
                            setting = new PervasiveEngineMultiSelectionSetting(settingID, settingInfo.sName,
                                selectionValue, allItems);
                        }
                        break;
                    case PVSETTINGENUM.PVSETTING_SINGLE_SEL:
                        Dictionary<uint, string> allItemsSingle;
                        List<uint> selectionValueSingle;
                        if (GetAllSelectionItems(hConnection, settingID, out allItemsSingle) &&
                            GetSelectionValue(hConnection, settingID, out selectionValueSingle))
                        {
                            // Only the first selected code is kept; an empty selection list would
                            // make [0] throw ArgumentOutOfRangeException.
                            setting = new PervasiveEngineSingleSelectionSetting(settingID, settingInfo.sName,
                                selectionValueSingle[0], allItemsSingle);
                        }
                        break;
                    case PVSETTINGENUM.PVSETTING_STRING:
                        uint sizeString = 0;
                        if (NativeMethods.PvGetStringValueSize(hConnection,
                            settingID, ref sizeString, PVDATA_CURRENT) == P_OK)
                        {
                            // The size query sets the StringBuilder's capacity, and the same
                            // variable is passed by ref to the read; e.g. a reported size of 16
                            // gives a 16-character buffer.
                            StringBuilder valueString = new System.Text.StringBuilder(Convert.ToInt32(sizeString));
                            if (NativeMethods.PvGetStringValue(hConnection,
                                settingID, ref sizeString, valueString, PVDATA_CURRENT) == P_OK)
                            {
                                setting = new PervasiveEngineStringSetting(settingID, settingInfo.sName, valueString.ToString());
                            }
                        }
                        break;
                }
            }

            return setting;
        }

        /// <summary>
        /// Builds a map from each possible selection code to its display string. allItems is
        /// created before any call, so callers get an empty map rather than null on failure.
        /// Returns true once the code list is read, even if some display strings could not be
        /// fetched; those codes are missing from the map. A code listed twice would make
        /// Dictionary.Add throw.
        /// </summary>
        private static bool GetAllSelectionItems(uint hConnection, uint settingID,
            out Dictionary<uint, string> allItems)
        {
            bool success = false;
            uint count = 0;
            allItems = new Dictionary<uint, string>();
            if (NativeMethods.PvCountSelectionItems(hConnection, settingID, ref count) == P_OK)
            {
                // Four bytes per code; e.g. 3 possible selections need a 12-byte buffer, copied
                // into int[3] below.
                IntPtr selectionsListPtr = Marshal.AllocHGlobal(4 * Convert.ToInt32(count));
                try
                {
                    if (NativeMethods.PvGetAllPossibleSelections(hConnection, settingID,
                        ref count, selectionsListPtr) == P_OK)
                    {
                        int[] selections = new int[count];
                        Marshal.Copy(selectionsListPtr, selections, 0, Convert.ToInt32(count));

                        string selectionString;
                        foreach (int selection in selections)
                        {
                            if (GetSelectionString(hConnection, settingID, Convert.ToUInt32(selection),
                                out selectionString))
                            {
                                allItems.Add(Convert.ToUInt32(selection), selectionString);
                            }
                        }
                        success = true;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(selectionsListPtr);
                    selectionsListPtr = IntPtr.Zero;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns String.Empty for an unlisted type; the constructor's Path.Combine then yields
        /// the bin directory itself, which File.Exists reports as false, giving an
        /// invalid-installation exception.
        /// </summary>
        private static string EngineFileNameForEngineType(PervasiveEngineType engineType)
        {
            string engineFileName = String.Empty;

            switch (engineType)
            {
                case PervasiveEngineType.Server:
                    engineFileName = Constants.PervasiveServerEngineFileName;
                    break;
                case PervasiveEngineType.Server64Bit:
                    engineFileName = Constants.PervasiveServer64BitEngineFileName;
                    break;
                case PervasiveEngineType.Workgroup:
                    engineFileName = Constants.PervasiveWorkgroupEngineFileName;
                    break;
            }

            return engineFileName;
        }

        /// <summary>
        /// Reads the current selection starting with room for one item and resizing at most once.
        /// If the first call answers P_E_BUFFER_TOO_SMALL, it is expected to leave the needed count
        /// in count, e.g. 3, so the second call gets 12 bytes. Any result other than P_OK after
        /// that leaves the list empty and returns false.
        /// </summary>
        private static bool GetSelectionValue(uint hConnection, uint settingID, out List<uint> selectionValueResult)
        {
            bool success = false;
            selectionValueResult = new List<uint>();

            uint count = 1;
            IntPtr selectionValuesPtr = Marshal.AllocHGlobal(4 * Convert.ToInt32(count));
            try
            {
                short callResult = NativeMethods.PvGetSelectionValue(hConnection, settingID,
                    ref count, selectionValuesPtr, PVDATA_CURRENT);

                if (callResult == P_E_BUFFER_TOO_SMALL)
                {
                    // The old buffer is freed and the local zeroed before reallocating, so if
                    // AllocHGlobal throws, the finally block passes IntPtr.Zero, which FreeHGlobal
                    // ignores, instead of freeing the old block a second time.
                    Marshal.FreeHGlobal(selectionValuesPtr);
                    selectionValuesPtr = IntPtr.Zero;

                    selectionValuesPtr = Marshal.AllocHGlobal(4 * Convert.ToInt32(count));
                    callResult = NativeMethods.PvGetSelectionValue(hConnection, settingID,
                        ref count, selectionValuesPtr, PVDATA_CURRENT);
                }

                if (callResult == P_OK)
                {
                    success = true;
                    // count now holds the number of items the engine reported, which sizes both
                    // the array and the copy.
                    int[] selectionValues = new int[count];
                    Marshal.Copy(selectionValuesPtr, selectionValues, 0, Convert.ToInt32(count));
                    foreach (int value in selectionValues)
                    {
                        selectionValueResult.Add(Convert.ToUInt32(value));
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(selectionValuesPtr);
                selectionValuesPtr = IntPtr.Zero;
            }

            return success;
        }

        /// <summary>
        /// Two-step read of one selection's display string: query its size, then fill a
        /// StringBuilder with that capacity. itemIndex receives a selection code from
        /// GetAllSelectionItems. Returns false with a null string when either call fails.
        /// </summary>
        private static bool GetSelectionString(uint hConnection, uint settingID,
            uint itemIndex, out string selectionString)
        {
            bool success = false;
            selectionString = null;

            uint sizeString = 0;
            if (NativeMethods.PvGetSelectionStringSize(hConnection, settingID,
                itemIndex, ref sizeString) == P_OK)
            {
                StringBuilder selectionStringBuilder = new StringBuilder(Convert.ToInt32(sizeString));
                if (NativeMethods.PvGetSelectionString(hConnection,
                    settingID, itemIndex, ref sizeString, selectionStringBuilder) == P_OK)
                {
                    selectionString = selectionStringBuilder.ToString();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Maps each engine type to its HKLM subkey and returns string.Empty for an unlisted type;
        /// both callers reject None before calling it.
        /// </summary>
        private static string LocalMachineSubKeyForEngineType(PervasiveEngineType engineType)
        {
            string subKey = string.Empty;

            switch (engineType)
            {
                case PervasiveEngineType.Server64Bit:
                    subKey = Constants.PervasiveServer64BitEngineSubKey;
                    break;
                case PervasiveEngineType.Server: 
                    subKey = Constants.PervasiveServerEngineSubKey; 
                    break;
                case PervasiveEngineType.Workgroup: 
                    subKey = Constants.PervasiveWorkgroupEngineSubKey; 
                    break;
            }

            return subKey;
        }

        #endregion
    }
}
