using System;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{

    /// <summary>
    /// Checks if the version of the installed Pervasive engine meets the expected version.
    /// </summary>
    [ExecutionContextConditionAttribute( ExecutionContext.Local | ExecutionContext.Remote | ExecutionContext.Site )]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "The class derives from a class that has this amount of coupling." )]
    internal sealed class PervasiveVersionCheck : PervasiveSystemCheck
    {
        #region methods
        
        /// <summary>
        /// Initializes a new instance of the PervasiveVersionCheck class.
        /// </summary>
        public PervasiveVersionCheck()
            : base( Strings.PervasiveVersionCheckTitle )
        {
        }


        /// <summary>
        /// Checks if the version for the 64 bit Pervasive engine is correct.
        /// </summary>
        /// <returns>An ISystemCheckResult that contains the result for the check.</returns>
        protected override ISystemCheckResult DoExecuteServer64BitEngineCheck()
        {            
            PervasiveEngine engine = new PervasiveEngine( PervasiveEngineType.Server64Bit );

            // Guards the Version constructor, which throws on a null or empty string, so a missing
            // expected version fails the check instead. A string that is present but malformed
            // still throws FormatException out of this method.
            if (string.IsNullOrEmpty(ExpectedEngineVersionAsString))
            {
                return SystemCheckResult.CreateFailResult(this, Strings.PervasiveServer64BitEngineVersionNotFound);
            }            
           
            if ( engine.Version < new Version( ExpectedEngineVersionAsString ) )
            {
                // The 64-bit check reuses the server engine's failure format. Its arguments are
                // the installed version, then the expected string.
                return SystemCheckResult.CreateFailResult( this, string.Format( System.Globalization.CultureInfo.CurrentCulture, Strings.PervasiveServerEngineVersionCheckFailedFormat, engine.Version.ToString(), ExpectedEngineVersionAsString ) );
            }

            return SystemCheckResult.CreatePassResult( this, Strings.PervasiveVersionCheckPassed );
        }


        /// <summary>
        /// Checks if the version for the Pervasive Server engine is correct.
        /// </summary>
        /// <returns>An ISystemCheckResult that contains the result for the check.</returns>
        protected override ISystemCheckResult DoExecuteServerEngineCheck()
        {            
            PervasiveEngine engine = new PervasiveEngine( PervasiveEngineType.Server );

            // Same guard as the 64-bit check, but with the server engine's own not-found message.
            if ( string.IsNullOrEmpty(ExpectedEngineVersionAsString))
            {
                return SystemCheckResult.CreateFailResult( this, Strings.PervasiveServerEngineVersionNotFound );
            }

            if ( engine.Version < new Version(ExpectedEngineVersionAsString))
            {
                return SystemCheckResult.CreateFailResult( this, string.Format( System.Globalization.CultureInfo.CurrentCulture, Strings.PervasiveServerEngineVersionCheckFailedFormat, engine.Version.ToString(), ExpectedEngineVersionAsString) );
            }

            return SystemCheckResult.CreatePassResult( this, Strings.PervasiveVersionCheckPassed );
        }


        /// <summary>
        /// Checks if the version for the Pervasive Workgroup engine is correct.
        /// </summary>
        /// <returns>An ISystemCheckResult that contains the result for the check.</returns>
        protected override ISystemCheckResult DoExecuteWorkgroupEngineCheck()
        {
            PervasiveEngine engine = new PervasiveEngine( PervasiveEngineType.Workgroup );

            if (string.IsNullOrEmpty(ExpectedEngineVersionAsString) )
            {
                return SystemCheckResult.CreateFailResult( this, Strings.PervasiveWorkgroupEngineVersionNotFound );
            }
           
            
            // Only an older engine fails here; an equal or newer one passes.
            if ( engine.Version < new Version( ExpectedEngineVersionAsString) )
            {
                return SystemCheckResult.CreateFailResult( this, string.Format( System.Globalization.CultureInfo.CurrentCulture, Strings.PervasiveWorkgroupEngineVersionCheckFailedFormat, engine.Version.ToString(), ExpectedEngineVersionAsString ) );
            }

            return SystemCheckResult.CreatePassResult( this, Strings.PervasiveVersionCheckPassed );
        }

        #endregion
    }
}
