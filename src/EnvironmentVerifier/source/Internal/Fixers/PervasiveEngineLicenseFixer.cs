/*
 * Attempts to repair the Pervasive engine license by starting the engine and then rerunning the
 * license check against it. OpenPervasiveEngine builds the engine from the engine type given as an
 * argument and loads its settings, and DoExecute starts it. PervasiveLicenseCheck.CheckEngine then
 * decides the outcome: Pass becomes Succeeded, and any other code becomes Failed with a fixed
 * message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Fixex the license of the Pervasive engine.
    /// </summary>
    internal sealed class PervasiveEngineLicenseFixer : ProblemFixer
    {
        #region methods

        /// <summary>
        /// Performs the execution of the ProblemFixer
        /// </summary>
        /// <returns>Returns an IProblemFixerResult</returns>
        protected override IProblemFixerResult DoExecute()
        {
            IProblemFixerResult result = null;
            PervasiveEngine engine = OpenPervasiveEngine();
            // The engine is started before the check, so the check runs against a running engine.
            engine.Start();

            PervasiveLicenseCheck check = new PervasiveLicenseCheck();
            ISystemCheckResult checkEngineResult = check.CheckEngine( engine );
            
            if ( checkEngineResult.ResultCode == SystemCheckResultCode.Pass )
            {
                result = new ProblemFixerResult( ProblemFixerStatus.Succeeded );
            }
            else
            {
                result = new ProblemFixerResult( ProblemFixerStatus.Failed, string.Format( CultureInfo.CurrentCulture, "The Pervasive PSQL license could not be fixed.  Please ensure that the Pervasive engine is running." ) );
            }

            return result;
        }

        /// <summary>
        /// Opens a PervasiveEngine
        /// </summary>
        /// <returns>An instance of the PervasiveEngine</returns>
        private PervasiveEngine OpenPervasiveEngine()
        {
            // Enum.Parse throws if the argument text is not a name or value of
            // PervasiveEngineType. That exception is not caught in this class, so it ends the
            // fixer instead of producing a Failed result.
            PervasiveEngineType engineType = (PervasiveEngineType)Enum.Parse( typeof( PervasiveEngineType ), GetStringArgument( Constants.PervasiveEngineTypeArgumentName, "ADSF", "ASDF", ":ASDF" ) );
            PervasiveEngine engine = new PervasiveEngine( engineType );
            engine.LoadSettings();
            return engine;
        }
        #endregion
    }
}
