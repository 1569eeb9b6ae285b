using System;
using System.Collections.Generic;

namespace Sage.Environment.Verification.ObjectModel
{
    /// <summary>
    /// Whether a fixer needs elevated rights.
    /// </summary>
    public enum ElevationRequirement
    {
        NotRequired,
        ElevationRequired,
    }

    /// <summary>
    /// Whether a fixer is offered to run automatically.
    /// </summary>
    public enum AutoFixBehavior
    {
        NotActivated,
        Activated,
    }

    /// <summary>
    /// The outcome of a fixer.
    /// </summary>
    public enum ProblemFixerStatus
    {
        Succeeded,
        Failed,
    }

    /// <summary>
    /// The result of a fixer.
    /// </summary>
    public interface IProblemFixerResult
    {
        /// <summary>
        /// Gets whether the fixer succeeded.
        /// </summary>
        ProblemFixerStatus Status { get; }

        /// <summary>
        /// Gets the result's message, or null.
        /// </summary>
        string Message { get; }
    }

    /// <summary>
    /// The result of a fixer.
    /// </summary>
    public sealed class ProblemFixerResult : IProblemFixerResult
    {
        private ProblemFixerStatus _status;
        private string _message;

        /// <summary>
        /// Initializes a new instance of the ProblemFixerResult class.
        /// </summary>
        public ProblemFixerResult(ProblemFixerStatus status)
            : this(status, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProblemFixerResult class with a message.
        /// </summary>
        public ProblemFixerResult(ProblemFixerStatus status, string message)
        {
            _status = status;
            _message = message;
        }

        /// <inheritdoc/>
        public ProblemFixerStatus Status
        {
            get { return _status; }
        }

        /// <inheritdoc/>
        public string Message
        {
            get { return _message; }
        }
    }

    /// <summary>
    /// Names the fixer that a failed check offers, with the arguments it hands to it.
    /// </summary>
    public sealed class ProblemFixerInfo
    {
        private Type _fixerType;
        private ElevationRequirement _elevationRequirement;
        private AutoFixBehavior _autoFixBehavior;
        private Dictionary<string, string> _arguments = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the ProblemFixerInfo class.
        /// </summary>
        /// <param name="fixerType">The type of the fixer, a <see cref="ProblemFixer"/>.</param>
        public ProblemFixerInfo(Type fixerType)
            : this(fixerType, ElevationRequirement.NotRequired, AutoFixBehavior.NotActivated)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProblemFixerInfo class.
        /// </summary>
        /// <param name="fixerType">The type of the fixer, a <see cref="ProblemFixer"/>.</param>
        /// <param name="elevationRequirement">Whether the fixer needs elevated rights.</param>
        /// <param name="autoFixBehavior">Whether the fixer is offered to run automatically.</param>
        public ProblemFixerInfo(Type fixerType, ElevationRequirement elevationRequirement, AutoFixBehavior autoFixBehavior)
        {
            _fixerType = fixerType;
            _elevationRequirement = elevationRequirement;
            _autoFixBehavior = autoFixBehavior;
        }

        /// <summary>
        /// Adds an argument that is handed to the fixer.
        /// </summary>
        public void AddArgument(string name, string value)
        {
            _arguments.Add(name, value);
        }

        /// <summary>
        /// Gets the type of the fixer.
        /// </summary>
        public Type FixerType
        {
            get { return _fixerType; }
        }

        /// <summary>
        /// Gets whether the fixer needs elevated rights.
        /// </summary>
        public ElevationRequirement ElevationRequirement
        {
            get { return _elevationRequirement; }
        }

        /// <summary>
        /// Gets whether the fixer is offered to run automatically.
        /// </summary>
        public AutoFixBehavior AutoFixBehavior
        {
            get { return _autoFixBehavior; }
        }

        /// <summary>
        /// Creates the fixer, hands it the arguments and runs it.
        /// </summary>
        public IProblemFixerResult Execute()
        {
            ProblemFixer fixer = (ProblemFixer)Activator.CreateInstance(_fixerType, true);
            return fixer.Execute(_arguments);
        }
    }

    /// <summary>
    /// Base class of the fixers that resolve a failed check.
    /// </summary>
    public abstract class ProblemFixer
    {
        private IDictionary<string, string> _arguments;

        /// <summary>
        /// Runs the fixer with the arguments that the check handed on; an exception gives
        /// a failed result with its message.
        /// </summary>
        public IProblemFixerResult Execute(IDictionary<string, string> arguments)
        {
            _arguments = arguments;
            try
            {
                return DoExecute();
            }
            catch (Exception ex)
            {
                return new ProblemFixerResult(ProblemFixerStatus.Failed, ex.Message);
            }
        }

        /// <summary>
        /// Performs the fix.
        /// </summary>
        protected abstract IProblemFixerResult DoExecute();

        /// <summary>
        /// Gets the value that the check added under the argument's name.
        /// </summary>
        /// <param name="name">The argument's name.</param>
        /// <param name="errorTexts">Texts that tell what is wrong when the argument was not handed on.</param>
        protected string GetStringArgument(string name, params string[] errorTexts)
        {
            string value;
            if (!_arguments.TryGetValue(name, out value))
            {
                throw new ArgumentException(string.Join(" ", errorTexts), name);
            }

            return value;
        }
    }
}
