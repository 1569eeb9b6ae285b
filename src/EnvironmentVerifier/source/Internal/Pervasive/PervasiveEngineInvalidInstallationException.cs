using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// PervasiveEngineInvalidInstallationException gets thrown when it appears that the
    /// Pervasive PSQL Engine was not correctly installed.
    /// </summary>
    sealed class PervasiveEngineInvalidInstallationException : Exception
    {
        /// <summary>
        /// Set only by the (engineType, message) constructor; the other constructors, including the
        /// serialization one, leave the enum's default value.
        /// </summary>
        private PervasiveEngineType _engineType;

        /// <summary>
        /// Constructs an instance of PervasiveEngineInvalidInstallationException.
        /// </summary>
        /// <param name="engineType">The type of Pervasive PSQL engine determined to not have been installed or installed incorrectly.</param>
        /// <param name="message">The message, a copy of which is used to initialize the Message property.</param>
        public PervasiveEngineInvalidInstallationException(PervasiveEngineType engineType, string message)
            : base(message)
        {
            // PervasiveSystemCheck puts this type's name into its failure message and remedy, so
            // it should name the engine that was expected.
            _engineType = engineType;
        }

        /// <summary>
        /// Constructs an instance of PervasiveEngineInvalidInstallationException.
        /// </summary>
        /// <param name="message">The message, a copy of which is used to initialize the Message property.</param>
        public PervasiveEngineInvalidInstallationException(string message)
            : base(message)
        {
        }

        // constructor normally implemented on public classes
        /// <summary>
        /// Constructs an instance of PervasiveEngineInvalidInstallationException.
        /// </summary>
        /// <param name="message">The message, a copy of which is used to initialize the Message property.</param>
        /// <param name="innerException">The innerException, a reference to which is used to initialize the InnerException property</param>
        public PervasiveEngineInvalidInstallationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        // constructor normally implemented on public classes
        /// <summary>
        /// Constructs an instance of PervasiveEngineInvalidInstallationException.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public PervasiveEngineInvalidInstallationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Indicates which type of Pervasive PSQL engine was expected but not found correctly installed.
        /// </summary>
        public PervasiveEngineType EngineType
        {
            // An instance built from a message alone, or deserialized, reports the default engine
            // type here, and that value then appears in those messages.
            get { return _engineType; }
        }

    }   // end class definition for PervasiveEngineInvalidInstallationException
}   // end namespace Sage.Environment.Verification.Internal
