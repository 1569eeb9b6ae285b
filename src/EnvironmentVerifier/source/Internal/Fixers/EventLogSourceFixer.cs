/*
 * Registers event log sources under the "Sage" log and sets the overflow policy on the "Sage" and
 * "Application" logs. It then creates one more source for each entry that
 * EventLogSources.DeSerialize returns. If any step throws, the remaining steps are skipped and the
 * exception message comes back as a Failed result; otherwise the result is Succeeded.
 */
using System;
using Sage.Diagnostics;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Event log source fixer
    /// </summary>
    internal sealed class EventLogSourceFixer : ProblemFixer
    {
        #region methdods
        
        /// <summary>
        /// Performs the execution of the ProblemFixer
        /// </summary>
        /// <returns>Returns an IProblemFixerResult</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We wand to catch all exceptions to return then IProblemFixerResult" )]
        protected override IProblemFixerResult DoExecute()
        {
            try
            {
                EventLogger.CreateEventLogSource( "Sage", "Sage.Diagnostics" );
                EventLogger.CreateEventLogSource( "Sage", "Sage.Diagnostics.Exception" );
                EventLogger.SetOverflowPolicy( true, "Sage" );
                EventLogger.SetOverflowPolicy( true, "Application" );

                // The deserialized sources are added after the two fixed ones. An empty list adds
                // nothing and the fixer still succeeds.
                EventLogSources sources = EventLogSources.DeSerialize();
                foreach ( EventLogSource source in sources.EventLogSourceList )
                {
                    EventLogger.CreateEventLogSource( "Sage", source.Name );
                }
            }
            catch ( Exception ex )
            {
                // Steps that ran before the exception are not undone.
                return new ProblemFixerResult( ProblemFixerStatus.Failed, ex.Message );
            }

            return new ProblemFixerResult( ProblemFixerStatus.Succeeded );
        }

        #endregion
    }
}
