// Stand-in for the PDF printer driver's control (the CDIntf interop assembly of the
// 'TS PDF Generator' print driver), which is a device driver and can't be had here.
// A printer counts as installed when the CDINTF_INSTALLED_PRINTERS environment variable
// names it (names separated by ';'). The driver's licence activation always refuses.
using System;

namespace CDIntf
{
    /// <summary>
    /// Stand-in for the PDF printer driver's control.
    /// </summary>
    public class CDIntfControl
    {
        private string _lastErrorMsg = string.Empty;

        /// <summary>
        /// Initializes the PDF side of the driver for the named printer.
        /// </summary>
        public bool PDFDriverInit(string printerName)
        {
            return Init(printerName);
        }

        /// <summary>
        /// Initializes the driver for the named printer.
        /// </summary>
        public bool DriverInit(string printerName)
        {
            return Init(printerName);
        }

        /// <summary>
        /// Activates the driver's licence for a company; the stand-in always refuses.
        /// </summary>
        public bool EnablePrinter(string companyName, string activationCode)
        {
            _lastErrorMsg = string.Format("The printer can't be activated for '{0}': this stand-in holds no driver licence.", companyName);
            return false;
        }

        /// <summary>
        /// Gets the reason the last call failed.
        /// </summary>
        public string GetLastErrorMsg()
        {
            return _lastErrorMsg;
        }

        private bool Init(string printerName)
        {
            string installed = System.Environment.GetEnvironmentVariable("CDINTF_INSTALLED_PRINTERS") ?? string.Empty;
            if (Array.IndexOf(installed.Split(';'), printerName) < 0)
            {
                _lastErrorMsg = string.Format("The printer '{0}' is not installed.", printerName);
                return false;
            }

            _lastErrorMsg = string.Empty;
            return true;
        }
    }
}
