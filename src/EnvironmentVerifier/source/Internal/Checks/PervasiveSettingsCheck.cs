/*
 * Checks, during install, upgrade and administrative runs, that an engine's settings can all be
 * read and that three required settings hold the expected values. Each of the three engine-type
 * entry points builds an engine for its type and calls ReportEngineSettings. That method loads the
 * settings, enables remote administration and lists every setting in the details. Only when it
 * passes does the entry point call VerifySettings. VerifySettings tests embedded spaces, create
 * file version and max MicroKernel memory usage, in that order, and stops at the first failure. On
 * failure it returns a ProblemFixerInfo naming the engine type, setting ID, target value and
 * whether to restart the engine.
 */
using System;
using System.Globalization;
using Sage.Environment.Verification.ObjectModel;
using System.Collections.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    [ExecutionContextCondition(ExecutionContext.Install | ExecutionContext.Upgrade | ExecutionContext.Admin)]
    internal sealed class PervasiveSettingsCheck : PervasiveSystemCheck
    {
        public PervasiveSettingsCheck()
            : base(Strings.PervasiveSettingsCheckTitle)
        {}

        /// <summary>
        /// A fail result from the reporting step already holds its failure info and is returned
        /// unchanged. Only a pass leads on to the three value checks.
        /// </summary>
        protected override ISystemCheckResult DoExecuteServer64BitEngineCheck()
        {
            PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Server64Bit);
            ProblemFixerInfo problemFixerInfo;
            ISystemCheckResult result = ReportEngineSettings(engine, out problemFixerInfo);
            if (result.ResultCode == SystemCheckResultCode.Pass)
                return VerifySettings(engine);
            return result;
        }
        /// <summary>
        /// Same sequence as the 64-bit server path, for the workgroup engine type.
        /// </summary>
        protected override ISystemCheckResult DoExecuteWorkgroupEngineCheck()
        {
            PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Workgroup);
            ProblemFixerInfo problemFixerInfo;
            ISystemCheckResult result = ReportEngineSettings(engine, out problemFixerInfo);
            if (result.ResultCode == SystemCheckResultCode.Pass)
                return VerifySettings(engine);
            return result;
        }
        /// <summary>
        /// Same sequence again, for the server engine type.
        /// </summary>
        protected override ISystemCheckResult DoExecuteServerEngineCheck()
        {
            PervasiveEngine engine = new PervasiveEngine(PervasiveEngineType.Server);
            ProblemFixerInfo problemFixerInfo;
            ISystemCheckResult result = ReportEngineSettings(engine, out problemFixerInfo);
            if (result.ResultCode == SystemCheckResultCode.Pass)
                return VerifySettings(engine);
            return result;
        }

        /// <summary>
        /// Checks stop at the first wrong value, so a run names at most one wrong setting even when
        /// several are wrong. If a setting is absent, its Verify method returns false with a null
        /// ProblemFixerInfo, and the fail result is built around that null.
        /// </summary>
        private ISystemCheckResult VerifySettings(PervasiveEngine engine)
        {
            // Report header.
            AddDetailsHeaderItem(Strings.SageSolvinorOfficeRequiredConfiguration);

            ProblemFixerInfo problemFixerInfo;
            if (!VerifyEmbeddedSpacesSetting(engine, out problemFixerInfo))
            {
                return SystemCheckResult.CreateFailResult(this,
                    String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Embedded Spaces"),
                    new SystemCheckFailureInfo(problemFixerInfo));
            }

            if (!VerifyCreateFileVersionSetting(engine, out problemFixerInfo))
            {
                return SystemCheckResult.CreateFailResult(this,
                    String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Create File Version"),
                    new SystemCheckFailureInfo(problemFixerInfo));
            }

            if (!VerifyMaxMicroKernelMemoryUsageSetting(engine, out problemFixerInfo))
            {
                return SystemCheckResult.CreateFailResult(this, 
                    String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Max MicroKernel Memory Usage"),
                    new SystemCheckFailureInfo(problemFixerInfo));
            }

            return SystemCheckResult.CreatePassResult(this,
                String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingsCheckPassedFormat, engine.EngineType.ToString()));
        }

        /// <summary>
        /// Passes only when the boolean setting is true. When it is false, the current value is
        /// logged and a request is prepared to set it to true without restarting the engine.
        /// </summary>
        private bool VerifyEmbeddedSpacesSetting(PervasiveEngine engine, out ProblemFixerInfo problemFixerInfo)
        {
            bool settingsOk = false;
            problemFixerInfo = null;

            PervasiveEngineSetting setting = engine.GetSetting(engine.EmbeddedSpacesSettingID);

            // Perform null validation if Embedded Spaces is NOT part of the Setting Category, otherwise it will fail.
            if (setting != null)
            {
                // The cast assumes this ID always maps to a boolean setting; any other setting
                // type throws InvalidCastException here, which is not caught in this class.
                PervasiveEngineBooleanSetting embeddedSpacesSetting = (PervasiveEngineBooleanSetting)setting;
                if (embeddedSpacesSetting.Value)
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsCorrectlySetFormat,
                        embeddedSpacesSetting.Name,
                        embeddedSpacesSetting.ValueAsEndUserString()));

                    settingsOk = true;
                }
                else
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsIncorrectlySetFormat,
                        embeddedSpacesSetting.Name,
                        embeddedSpacesSetting.ValueAsEndUserString()));

                    problemFixerInfo = new ProblemFixerInfo(typeof(PervasiveEngineSettingsFixer), ElevationRequirement.ElevationRequired, AutoFixBehavior.Activated);
                    problemFixerInfo.AddArgument(Constants.PervasiveEngineTypeArgumentName, engine.EngineType.ToString());
                    problemFixerInfo.AddArgument(Constants.SettingIdArgumentName, engine.EmbeddedSpacesSettingID.ToString(CultureInfo.InvariantCulture));
                    // The target value is sent as text; bool.TrueString is "True".
                    problemFixerInfo.AddArgument(Constants.SettingValueArgumentName, bool.TrueString);
                    // This is the only one of the three settings whose change is requested without
                    // an engine restart.
                    problemFixerInfo.AddArgument(Constants.RestartEngineArgumentName, bool.FalseString);
                }
            }

            return settingsOk;
        }

        private bool VerifyCreateFileVersionSetting(PervasiveEngine engine, out ProblemFixerInfo problemFixerInfo)
        {
            bool settingsOk = false;
            problemFixerInfo = null;

            PervasiveEngineSetting setting = engine.GetSetting(engine.CreateFileVersionSettingID);

            // Perform null validation if Create File Version is NOT part of the Setting Category, otherwise it will fail.
            if (setting != null)
            {
                PervasiveEngineSingleSelectionSetting createFileVersionSetting = (PervasiveEngineSingleSelectionSetting)setting;
                // The comparison uses selection indexes, not display text: the index for "9.5" is
                // looked up and then compared with Value. Example: if
                // GetSelectionIndexForStringValue returns 2, the check passes only when Value is
                // 2, and on failure the request carries "2" as the value, with a restart.
                uint pervasiveVersion9_5SelectionIndex = createFileVersionSetting.GetSelectionIndexForStringValue("9.5");
                if (createFileVersionSetting.Value == pervasiveVersion9_5SelectionIndex)
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsCorrectlySetFormat,
                        createFileVersionSetting.Name,
                        createFileVersionSetting.ValueAsEndUserString()));

                    settingsOk = true;
                }
                else
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsIncorrectlySetFormat,
                        createFileVersionSetting.Name,
                        createFileVersionSetting.ValueAsEndUserString()));

                    problemFixerInfo = new ProblemFixerInfo(typeof(PervasiveEngineSettingsFixer), ElevationRequirement.ElevationRequired, AutoFixBehavior.Activated);
                    problemFixerInfo.AddArgument(Constants.PervasiveEngineTypeArgumentName, engine.EngineType.ToString());
                    problemFixerInfo.AddArgument(Constants.SettingIdArgumentName, engine.CreateFileVersionSettingID.ToString(CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.SettingValueArgumentName, pervasiveVersion9_5SelectionIndex.ToString(CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.RestartEngineArgumentName, bool.TrueString);
                }
            }

            return settingsOk;
        }

        private bool VerifyMaxMicroKernelMemoryUsageSetting(PervasiveEngine engine, out ProblemFixerInfo problemFixerInfo)
        {
            bool settingsOk = false;
            problemFixerInfo = null;

            PervasiveEngineSetting setting = engine.GetSetting(engine.MaxMicroKernelMemoryUsageSettingID);
            if (setting != null)
            {
                // The cast assumes this ID always maps to a 32-bit integer setting.
                PervasiveEngineInt32Setting maximumMicroKernelMemoryUsageSetting = (PervasiveEngineInt32Setting)setting;
                // Values at or below 60 pass, so 60 passes and 61 fails. On failure the request
                // sets the value to exactly 60 and asks for an engine restart.
                if (maximumMicroKernelMemoryUsageSetting.Value <= 60)
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsCorrectlySetFormat,
                        maximumMicroKernelMemoryUsageSetting.Name,
                        maximumMicroKernelMemoryUsageSetting.ValueAsEndUserString()));

                    settingsOk = true;
                }
                else
                {
                    AddDetailsItem(String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsIncorrectlySetFormat,
                        maximumMicroKernelMemoryUsageSetting.Name,
                        maximumMicroKernelMemoryUsageSetting.ValueAsEndUserString()));

                    problemFixerInfo = new ProblemFixerInfo(typeof(PervasiveEngineSettingsFixer), ElevationRequirement.ElevationRequired, AutoFixBehavior.Activated);
                    problemFixerInfo.AddArgument(Constants.PervasiveEngineTypeArgumentName, engine.EngineType.ToString());
                    problemFixerInfo.AddArgument(Constants.SettingIdArgumentName, engine.MaxMicroKernelMemoryUsageSettingID.ToString(CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.SettingValueArgumentName, Convert.ToString(60, CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.RestartEngineArgumentName, bool.TrueString);
                }
            }
            return settingsOk;
        }

        /// <summary>
        /// Returns a fail result as soon as reading any category throws, otherwise a pass result.
        /// Callers use the pass only to decide whether to go on to VerifySettings, and discard its
        /// text.
        /// </summary>
        private ISystemCheckResult ReportEngineSettings(PervasiveEngine engine, out ProblemFixerInfo problemFixerInfo)
        {
            problemFixerInfo = null;
            // Keep track of the last setting ID processed to 
            // provide context if we go into error leaving the
            // system in a corrupt state
            uint lastSettingID = 0;
            // VerifySettings later reads values through GetSetting on this same engine object
            // without loading again, so this load also supplies the values it checks.
            engine.LoadSettings();
            // This assignment is made on every run, before any setting is listed and whether or
            // not the later checks pass.
            engine.AllowRemoteAdministration = true;

            ReadOnlyCollection<PervasiveEngineSettingCategory> categories = engine.SettingCategories;
            
            foreach (PervasiveEngineSettingCategory category in categories)
            {
                // The try covers one category at a time, but the first exception in any category
                // ends the method with a fail result. Later categories are then not listed.
                try
                {
                    // Some categories don't have settings.
                    if (category.Settings.Count > 0)
                    {
                        // Category header is category name, ID.
                        AddDetailsHeaderItem(string.Format(CultureInfo.CurrentCulture,
                            Strings.PervasiveSettingsDetailHeaderFormat,
                            category.Name,
                            category.ID));

                        ReadOnlyCollection<PervasiveEngineSetting> settings = category.Settings;
                        foreach (PervasiveEngineSetting setting in settings)
                        {
                            // Recorded before the detail line is built, so if reading the name,
                            // kind or value throws, the error message names the setting being
                            // read. It stays 0 if the exception comes before any setting in the
                            // first populated category is read.
                            lastSettingID = setting.ID;

                            // Setting is setting name, ID: setting kind.
                            // Value is value.
                            AddDetailsNamedValueItem(string.Format(CultureInfo.CurrentCulture,
                                Strings.PervasiveSettingsDetailItemFormat,
                                setting.Name,
                                setting.ID,
                                setting.SettingKindAsEndUserString),
                                setting.ValueAsEndUserString());
                        }
                    }
                }
                catch
                {
                    // Lines added before the exception stay in the details, so the listing shows
                    // how far reporting got.
                    AddDetailsItem(string.Format(CultureInfo.CurrentCulture,
                        "Error reporting Pervasive settings (last setting {0})",
                        lastSettingID));

                    // The request built here always targets the max MicroKernel memory usage
                    // setting with value 60 and a restart, independent of lastSettingID.
                    problemFixerInfo = new ProblemFixerInfo(typeof(PervasiveEngineSettingsFixer), ElevationRequirement.ElevationRequired, AutoFixBehavior.Activated);
                    problemFixerInfo.AddArgument(Constants.PervasiveEngineTypeArgumentName, engine.EngineType.ToString());
                    problemFixerInfo.AddArgument(Constants.SettingIdArgumentName, engine.MaxMicroKernelMemoryUsageSettingID.ToString(CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.SettingValueArgumentName, Convert.ToString(60, CultureInfo.InvariantCulture));
                    problemFixerInfo.AddArgument(Constants.RestartEngineArgumentName, bool.TrueString);

                    return SystemCheckResult.CreateFailResult(this,
                        String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingIsNotConfiguredCorrectlyFormat, "Report Engine Settings"),
                        new SystemCheckFailureInfo(problemFixerInfo));
                }
            }
            
            // Reached only if every category was listed without an exception, which includes the
            // case of an engine with no categories or only empty ones.
            return SystemCheckResult.CreatePassResult(this, String.Format(CultureInfo.CurrentCulture, Strings.PervasiveSettingsCheckPassedFormat, engine.EngineType.ToString()));
        }
    }
}
