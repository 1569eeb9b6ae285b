using System;
using Sage.Environment.Verification.ObjectModel;

using System.Globalization;
using Sage.LinkedSourceCodeFiles;

namespace Sage.Environment.Verification.Internal
{
  /// <summary>
  /// This check runs only inside the installation configuration wizards listed here.
  /// </summary>
  [ExecutionContextCondition(ExecutionContext.AdvantageInstallationConfigurationWizard |
    ExecutionContext.GlobalMomentumInstallationConfigurationWizard |
    ExecutionContext.MomentumInstallationConfigurationWizard)]
  internal sealed class PdfPrintDriverCheck : SystemCheck 
  {
    public PdfPrintDriverCheck() 
      : base(Strings.PdfPrintDriverCheckTitle) { }

    /// <summary>
    /// Performs the PDF print driver check.
    /// </summary>
    /// <returns></returns>
    protected override ISystemCheckResult DoExecute()
    {
      // result stays null until a step fails. Each later step first tests result == null, so the
      // first failing call ends the chain and the later calls are never made.
      ISystemCheckResult result = null;
      try
      {
        CDIntf.CDIntfControl pdfControl = new CDIntf.CDIntfControl();

        // We need to call PDFDriverInit().
        if (result == null &&
            !pdfControl.PDFDriverInit(SagePdf.PdfPrintDriverName))
        {
          // The error text is read straight after the failing call, so it describes that call and
          // not a later one.
          AddDetailsItem(string.Format(
            CultureInfo.CurrentCulture,
            "'PDFDriverInit()' failed;  last error message is '{0}'.",
            pdfControl.GetLastErrorMsg()));

          result = SystemCheckResult.CreateFailResult(
            this, Strings.PdfPrintDriverCheckFailed);
        }

        // We need to call DriverInit().
        if (result == null &&
            !pdfControl.DriverInit(SagePdf.PdfPrintDriverName))
        {
          AddDetailsItem(string.Format(
            CultureInfo.CurrentCulture,
            "'DriverInit()' failed;  last error message is '{0}'.",
            pdfControl.GetLastErrorMsg()));

          result = SystemCheckResult.CreateFailResult(
            this, Strings.PdfPrintDriverCheckFailed);
        }

        // We need to call EnablePrinter().
        if (result == null &&
            !pdfControl.EnablePrinter(SagePdf.PdfCompanyName, SagePdf.PdfActivationCode))
        {
          AddDetailsItem(string.Format(
            CultureInfo.CurrentCulture,
            "'EnablePrinter()' failed;  last error message is '{0}'.",
            pdfControl.GetLastErrorMsg()));

          result = SystemCheckResult.CreateFailResult(
            this, Strings.PdfPrintDriverCheckFailed);
        }

        // We have a winner.
        if (result == null)
        {
          result = SystemCheckResult.CreatePassResult(
            this, Strings.PdfPrintDriverCheckPassed);
        }
      }
      catch (System.DllNotFoundException)
      {
        AddDetailsItem("PDF Print Driver not found.");
        result = SystemCheckResult.CreateFailResult(this, Strings.PdfPrintDriverCheckFailed);
      }

      return result;
    }
    /// <summary>
    /// Gets the result of the operation if an unhandled exception is thrown.
    /// </summary>
    /// <remarks>This property must be implemented by each check.  If an
    /// unhandled exception is thrown and this property is retrieved,
    /// the UnhandledExceptionResult consumer should return a system
    /// check result with status FAIL.  This ensures the manager object
    /// only throws exceptions it knows about.</remarks>
    public override ISystemCheckResult UnhandledExceptionResult
    {
      get
      {
        return
          SystemCheckResult.CreateFailResult(
            this, Strings.PdfPrintDriverCheckFailed);
      }
    }

  }
}
