/*
 * Reads the four string arguments that the check added through ProblemFixerInfo.AddArgument, finds
 * the engine setting by its ID, parses the value text to fit that setting's kind, writes it back
 * and restarts the engine if asked. A missing argument or text that will not parse throws, and
 * ProblemFixer.Execute turns that exception into a Failed result carrying its message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Sets a setting of the Pervasive engine to the value that PervasiveSettingsCheck
    /// requires, and restarts the engine when the check asks for it.
    /// </summary>
    internal sealed class PervasiveEngineSettingsFixer : ProblemFixer
    {
        #region methods

        private const string MissingArgument = "The Pervasive PSQL settings fixer was not handed this argument.";

        /// <summary>
        /// Performs the execution of the ProblemFixer
        /// </summary>
        /// <returns>Returns an IProblemFixerResult</returns>
        protected override IProblemFixerResult DoExecute()
        {
            // The argument must name a PervasiveEngineType member, such as "Workgroup"; any other
            // text throws ArgumentException.
            PervasiveEngineType engineType = (PervasiveEngineType)Enum.Parse(typeof(PervasiveEngineType), GetStringArgument(Constants.PervasiveEngineTypeArgumentName, MissingArgument));
            // Parsed with the invariant culture, so "42" reads the same on any machine; a negative
            // number or one above 4294967295 throws.
            uint settingId = UInt32.Parse(GetStringArgument(Constants.SettingIdArgumentName, MissingArgument), CultureInfo.InvariantCulture);
            string settingValue = GetStringArgument(Constants.SettingValueArgumentName, MissingArgument);
            // Boolean.Parse accepts "True" or "false" in any case, but "1" or "yes" throws.
            bool restartEngine = Boolean.Parse(GetStringArgument(Constants.RestartEngineArgumentName, MissingArgument));

            PervasiveEngine engine = new PervasiveEngine(engineType);
            engine.LoadSettings();
            PervasiveEngineSetting setting = engine.GetSetting(settingId);
            // A null setting means no setting has that ID, which is reported as a Failed result
            // rather than thrown.
            if (setting == null)
            {
                return new ProblemFixerResult(ProblemFixerStatus.Failed, String.Format(CultureInfo.CurrentCulture,
                    "The setting {0} was not found on the Pervasive PSQL {1} Engine.", settingId, engineType));
            }

            // Each setting class fixes its own kind in its constructor, so these casts match the
            // kind. A kind not listed here leaves the value unchanged, and it is still written.
            switch (setting.SettingKind)
            {
                case PervasiveEngine.PVSETTINGENUM.PVSETTING_BOOLEAN:
                    ((PervasiveEngineBooleanSetting)setting).Value = Boolean.Parse(settingValue);
                    break;
                case PervasiveEngine.PVSETTINGENUM.PVSETTING_LONG:
                    ((PervasiveEngineInt32Setting)setting).Value = Int32.Parse(settingValue, CultureInfo.InvariantCulture);
                    break;
                case PervasiveEngine.PVSETTINGENUM.PVSETTING_STRING:
                    ((PervasiveEngineStringSetting)setting).Value = settingValue;
                    break;
                case PervasiveEngine.PVSETTINGENUM.PVSETTING_SINGLE_SEL:
                    ((PervasiveEngineSingleSelectionSetting)setting).Value = UInt32.Parse(settingValue, CultureInfo.InvariantCulture);
                    break;
                case PervasiveEngine.PVSETTINGENUM.PVSETTING_MULTI_SEL:
                    ((PervasiveEngineMultiSelectionSetting)setting).Value = new List<uint>(
                        Array.ConvertAll<string, uint>(settingValue.Split(','), UInt32.Parse));
                    break;
            }

            // On a failed write the fixer returns Failed with the setting's name and skips the
            // restart.
            if (!engine.UpdateSettingValue(setting))
            {
                return new ProblemFixerResult(ProblemFixerStatus.Failed, String.Format(CultureInfo.CurrentCulture,
                    "The setting '{0}' could not be written to the Pervasive PSQL {1} Engine.", setting.Name, engineType));
            }

            // The restart happens only after a successful write.
            if (restartEngine)
            {
                engine.Restart();
            }

            return new ProblemFixerResult(ProblemFixerStatus.Succeeded);
        }

        #endregion
    }
}
