#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

#endregion

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Represents the errors that occur during execution of a Pervasive DTI method call.
    /// </summary>
    /// <seealso cref="PervasiveEngine"/>
    internal sealed class PervasiveDTIException : Exception
    {
        #region Private fields

        /// <summary>
        /// Only the four-argument constructor sets these fields. The other constructors leave
        /// ResultCode at 0 and MethodCall and Resolution null, so callers should not rely on them
        /// being filled.
        /// </summary>
        private Int16 _resultCode;
        private String _methodCall;
        private String _message;
        private String _resolution;

        #endregion

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PervasiveDTIException"/> class.
        /// </summary>
        /// <param name="resultCode">The result code that was returned from Pervasive.</param>
        /// <param name="methodCall">The method call that caused the exception to be thrown.</param>
        /// <param name="message">A description of the exception.</param>
        /// <param name="resolution">Recommended resolution to the error condition.</param>
        public PervasiveDTIException(Int16 resultCode, String methodCall, String message, String resolution)
        {
            // The message is stored here and not passed to the base constructor, which is why
            // Message is overridden to return it.
            _resultCode = resultCode;
            _methodCall = methodCall;
            _message = message;
            _resolution = resolution;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PervasiveDTIException"/> class.
        /// </summary>
        /// <param name="message">A description of the exception.</param>
        public PervasiveDTIException(String message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PervasiveDTIException"/> class.
        /// </summary>
        /// <param name="message">A description of the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public PervasiveDTIException(String message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PervasiveDTIException"/> class
        /// with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual
        /// information about the source or destination.</param>
        public PervasiveDTIException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the result code returned from Pervasive.
        /// </summary>
        /// <value>Result code.</value>
        public Int16 ResultCode
        {
            get
            {
                return _resultCode;
            }
        }

        /// <summary>
        /// Gets the method call being executed when the error occurred.
        /// </summary>
        /// <value>Method call.</value>
        public String MethodCall
        {
            get
            {
                return _methodCall;
            }
        }

        /// <summary>
        /// Gets a description of the exception.
        /// </summary>
        /// <value>Exception description.</value>
        public override String Message
        {
            get
            {
                // A null _message falls back to the base text. That is the message given to the
                // other constructors, or the default Exception text when the four-argument
                // constructor was passed null.
                return _message ?? base.Message;
            }
        }

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        /// <value>Resolution.</value>
        public String Resolution
        {
            get
            {
                return _resolution;
            }
        }

        #endregion
    }
}
