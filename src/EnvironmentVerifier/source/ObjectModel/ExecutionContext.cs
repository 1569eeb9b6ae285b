using System;

namespace Sage.Environment.Verification.ObjectModel
{
    /// <summary>
    /// The contexts in which the environment verifier runs; a check names the contexts
    /// it runs in with an <see cref="ExecutionContextConditionAttribute"/>.
    /// </summary>
    [Flags]
    public enum ExecutionContext
    {
        Install = 0x1,
        Upgrade = 0x2,
        Admin = 0x4,
        Desktop = 0x8,
        Site = 0x10,
        ThinClient = 0x20,
        DesktopAndOnlineServices = 0x40,
        AdvantageInstallationConfigurationWizard = 0x80,
        GlobalMomentumInstallationConfigurationWizard = 0x100,
        MomentumInstallationConfigurationWizard = 0x200,
        Local = 0x400,
        Remote = 0x800,
    }

    /// <summary>
    /// Says in which contexts a system check runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ExecutionContextConditionAttribute : Attribute
    {
        private ExecutionContext _context;

        /// <summary>
        /// Initializes a new instance of the ExecutionContextConditionAttribute class.
        /// </summary>
        /// <param name="context">The contexts in which the check runs.</param>
        public ExecutionContextConditionAttribute(ExecutionContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Gets the contexts in which the check runs.
        /// </summary>
        public ExecutionContext Context
        {
            get { return _context; }
        }
    }
}
