using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Sage.Environment.Verification.ObjectModel
{
    /// <summary>
    /// Base class of the system checks. A check gathers the details that are shown with
    /// its result while it runs.
    /// </summary>
    public abstract class SystemCheck
    {
        #region Private fields

        private string _title;
        private List<string> _details = new List<string>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SystemCheck class.
        /// </summary>
        /// <param name="title">The title of the check.</param>
        protected SystemCheck(string title)
        {
            _title = title;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the title of the check.
        /// </summary>
        public string Title
        {
            get { return _title; }
        }

        /// <summary>
        /// Gets the details gathered while the check ran, one line each.
        /// </summary>
        public ReadOnlyCollection<string> Details
        {
            get { return _details.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the result of the check when <see cref="DoExecute"/> throws.
        /// </summary>
        public virtual ISystemCheckResult UnhandledExceptionResult
        {
            get
            {
                return SystemCheckResult.CreateFailResult(this,
                    string.Format(CultureInfo.CurrentCulture, "The check '{0}' did not complete.", _title));
            }
        }

        /// <summary>
        /// Runs the check; an exception gives the <see cref="UnhandledExceptionResult"/>, with
        /// the exception's message in the details.
        /// </summary>
        public ISystemCheckResult Execute()
        {
            try
            {
                return DoExecute();
            }
            catch (Exception ex)
            {
                AddDetailsItem(ex.Message);
                return UnhandledExceptionResult;
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Performs the check.
        /// </summary>
        protected abstract ISystemCheckResult DoExecute();

        /// <summary>
        /// Adds a header to the details.
        /// </summary>
        protected void AddDetailsHeaderItem(string header)
        {
            _details.Add("[" + header + "]");
        }

        /// <summary>
        /// Adds an item to the details.
        /// </summary>
        protected void AddDetailsItem(string item)
        {
            _details.Add(item);
        }

        /// <summary>
        /// Adds a name = value pair to the details.
        /// </summary>
        protected void AddDetailsNamedValueItem(string name, string value)
        {
            _details.Add(name + " = " + value);
        }

        #endregion
    }
}
