/*
 * Serves as a base for Pervasive PSQL engine checks. DoExecute stores the expected engine version,
 * then probes for installed engine configurations in a fixed priority order: 64-bit server, then
 * server, then workgroup. It calls only the abstract hook for the first match and returns that
 * subclass's result. If no configuration is found, or either of the two Pervasive exception types
 * is thrown, DoExecute builds a fail result with a resolution text. Any other exception propagates
 * to the caller.
 */
using System;
using System.Globalization;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Base class for the Pervasive PSQL checks. Determines which engine is installed
    /// and runs the matching engine check.
    /// </summary>
    abstract class PervasiveSystemCheck : SystemCheck
    {
        /// <summary>
        /// At most one of these hooks runs per execution, chosen by DoExecute.
        /// </summary>
        protected abstract ISystemCheckResult DoExecuteServerEngineCheck();
        protected abstract ISystemCheckResult DoExecuteServer64BitEngineCheck();
        protected abstract ISystemCheckResult DoExecuteWorkgroupEngineCheck();

        /// <summary>
        /// Stays empty until DoExecute runs, so subclasses should read
        /// ExpectedEngineVersionAsString only from inside the hooks.
        /// </summary>
        private string _expectedEngineVersionAsString = "";

        /// <summary>
        /// Instantiates a new instance of PervasiveSystemCheck.
        /// </summary>
        public PervasiveSystemCheck(string title) : base(title)
        {
        }

        /// <summary>
        /// Gets the expected Pervasive PSQL engine version.
        /// </summary>
        protected string ExpectedEngineVersionAsString
        {
            get { return _expectedEngineVersionAsString; }
        }

        /// <summary>
        /// Execute the check.
        /// </summary>
        protected override ISystemCheckResult DoExecute()
        {
            ISystemCheckResult result = SystemCheckResult.CreatePassResult(this, "No Pervasive PSQL Engines required by the product manifest.");

            try
            {
                // Assigned before any hook is called, so every hook sees the value.
                _expectedEngineVersionAsString = "9.61.6.0";

                // The order decides ties: a machine with both 64-bit and 32-bit server
                // configurations is checked as 64-bit.
                if (PervasiveEngine.EngineConfigurationExists(PervasiveEngineType.Server64Bit))
                {
                    result = DoExecuteServer64BitEngineCheck();
                }
                else if (PervasiveEngine.EngineConfigurationExists(PervasiveEngineType.Server))
                {
                    result = DoExecuteServerEngineCheck();
                }
                else if (PervasiveEngine.EngineConfigurationExists(PervasiveEngineType.Workgroup))
                {
                    result = DoExecuteWorkgroupEngineCheck();
                }
                else
                {
                    result = SystemCheckResult.CreateFailResult(this,
                        string.Format(CultureInfo.CurrentCulture, "Expected Pervasive PSQL Engine does not appear to be correctly installed."),
                        new SystemCheckFailureInfo(string.Format(CultureInfo.CurrentCulture, "Remove and reinstall the Pervasive PSQL Engine.")));
                }
            }
            catch (PervasiveEngineInvalidInstallationException ex)
            {
                // If the exception was built without an engine type, EngineType is the enum's
                // default value, and that name appears in the message.
                AddDetailsItem(ex.Message);
                string message = string.Format(CultureInfo.CurrentCulture, "Expected Pervasive PSQL {0} Engine does not appear to be correctly installed.", ex.EngineType.ToString());
                result = SystemCheckResult.CreateFailResult(this, message,
                    new SystemCheckFailureInfo(string.Format(CultureInfo.CurrentCulture, "Remove and reinstall the Pervasive PSQL {0} Engine.", ex.EngineType.ToString())));
            }
            catch (PervasiveDTIException ex)
            {
                // The DTI exception supplies both the failure text and its own resolution.
                result = SystemCheckResult.CreateFailResult(this, ex.Message, new SystemCheckFailureInfo(ex.Resolution));
            }

            return result;
        }
    }
}
