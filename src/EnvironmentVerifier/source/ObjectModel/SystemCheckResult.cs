using System;

namespace Sage.Environment.Verification.ObjectModel
{
    /// <summary>
    /// The outcome of a system check.
    /// </summary>
    public enum SystemCheckResultCode
    {
        Pass,
        Fail,
    }

    /// <summary>
    /// The result of a system check.
    /// </summary>
    public interface ISystemCheckResult
    {
        /// <summary>
        /// Gets the check that gave the result.
        /// </summary>
        SystemCheck Check { get; }

        /// <summary>
        /// Gets whether the check passed.
        /// </summary>
        SystemCheckResultCode ResultCode { get; }

        /// <summary>
        /// Gets the result's message.
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Gets how a failure is resolved, or null.
        /// </summary>
        SystemCheckFailureInfo FailureInfo { get; }
    }

    /// <summary>
    /// The result of a system check.
    /// </summary>
    public sealed class SystemCheckResult : ISystemCheckResult
    {
        private SystemCheck _check;
        private SystemCheckResultCode _resultCode;
        private string _message;
        private SystemCheckFailureInfo _failureInfo;

        private SystemCheckResult(SystemCheck check, SystemCheckResultCode resultCode, string message, SystemCheckFailureInfo failureInfo)
        {
            _check = check;
            _resultCode = resultCode;
            _message = message;
            _failureInfo = failureInfo;
        }

        /// <summary>
        /// Creates the result of a check that passed.
        /// </summary>
        public static ISystemCheckResult CreatePassResult(SystemCheck check, string message)
        {
            return new SystemCheckResult(check, SystemCheckResultCode.Pass, message, null);
        }

        /// <summary>
        /// Creates the result of a check that failed.
        /// </summary>
        public static ISystemCheckResult CreateFailResult(SystemCheck check, string message)
        {
            return new SystemCheckResult(check, SystemCheckResultCode.Fail, message, null);
        }

        /// <summary>
        /// Creates the result of a check that failed, with how to resolve the failure.
        /// </summary>
        public static ISystemCheckResult CreateFailResult(SystemCheck check, string message, SystemCheckFailureInfo failureInfo)
        {
            return new SystemCheckResult(check, SystemCheckResultCode.Fail, message, failureInfo);
        }

        /// <inheritdoc/>
        public SystemCheck Check
        {
            get { return _check; }
        }

        /// <inheritdoc/>
        public SystemCheckResultCode ResultCode
        {
            get { return _resultCode; }
        }

        /// <inheritdoc/>
        public string Message
        {
            get { return _message; }
        }

        /// <inheritdoc/>
        public SystemCheckFailureInfo FailureInfo
        {
            get { return _failureInfo; }
        }
    }

    /// <summary>
    /// How a failed check is resolved: a resolution text, or a fixer that the check offers.
    /// </summary>
    public sealed class SystemCheckFailureInfo
    {
        private string _resolution;
        private ProblemFixerInfo _problemFixerInfo;

        /// <summary>
        /// Initializes a new instance of the SystemCheckFailureInfo class with a resolution text.
        /// </summary>
        public SystemCheckFailureInfo(string resolution)
        {
            _resolution = resolution;
        }

        /// <summary>
        /// Initializes a new instance of the SystemCheckFailureInfo class with the fixer that resolves the failure.
        /// </summary>
        public SystemCheckFailureInfo(ProblemFixerInfo problemFixerInfo)
        {
            _problemFixerInfo = problemFixerInfo;
        }

        /// <summary>
        /// Gets the resolution text, or null.
        /// </summary>
        public string Resolution
        {
            get { return _resolution; }
        }

        /// <summary>
        /// Gets the fixer that resolves the failure, or null.
        /// </summary>
        public ProblemFixerInfo ProblemFixerInfo
        {
            get { return _problemFixerInfo; }
        }
    }
}
