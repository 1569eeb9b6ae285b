using System;
using System.Globalization;

using Microsoft.Win32;
using Sage.Environment.Verification.ObjectModel;

namespace Sage.Environment.Verification.Internal 
{
	/// <summary>
	/// MSXML check.
	/// </summary>
	[ExecutionContextCondition(ExecutionContext.Desktop | ExecutionContext.DesktopAndOnlineServices | ExecutionContext.ThinClient)]
	sealed class MsxmlCheck : SystemCheck
	{
		/// <summary>
		/// Lowest accepted major version; the digit read from the server path must be at least
		/// this.
		/// </summary>
		private const int m_minMajVersion = 6;
		/// <summary>
		/// Instantiates a new instance of MsxmlCheck.
		/// </summary>
		public MsxmlCheck() : base(Strings.MsxmlCheckTitle)
		{
		}

		/// <summary>
		/// Execute the check.
		/// </summary>
		protected override ISystemCheckResult DoExecute()
		{
			// Stays null unless every step succeeds; a null here becomes the fail result below.
			ISystemCheckResult result = null;

			// First, see if we can create an XML DOM document.
			Type msxml2DOMDocumentType = Type.GetTypeFromProgID(Constants.MSXML2DOMDocumentProgId);

			if(msxml2DOMDocumentType == null)
			{
				AddDetailsItem(string.Format(CultureInfo.CurrentUICulture, Strings.FailedToGetTypeFormat, Constants.MSXML2DOMDocumentProgId));
			}
			else
			{
				// Creating an instance proves the ProgID can be used, not merely that it is
				// registered.
				object msxml2DOMDocument = System.Activator.CreateInstance(msxml2DOMDocumentType);
				if(msxml2DOMDocument == null)
				{
					AddDetailsItem(string.Format(CultureInfo.CurrentUICulture, Strings.FailedToCreateObjectInstanceFormat, Constants.MSXML2DOMDocumentProgId));
				}
				else
				{
					// We're done with this - try to free it immediately.
					System.Runtime.InteropServices.Marshal.FinalReleaseComObject(msxml2DOMDocument);
					msxml2DOMDocument = null;

					// Try to get the GUID for MSXML2 6.0.
					using(RegistryKey classesRootKey = Registry.ClassesRoot.OpenSubKey("CLSID\\{88d96a10-f192-11d4-a65f-0040963251e5}\\InProcServer32", false))
					{
						if(classesRootKey != null)
						{
							// GetValue(null) reads the key's default value, which holds the server
							// DLL path.
							string targetContent = (string)classesRootKey.GetValue(null);
							if(!string.IsNullOrEmpty(targetContent))
							{
								int index = targetContent.IndexOf("msxml", 0, targetContent.Length, StringComparison.InvariantCultureIgnoreCase);
								if(index != -1) // If msxml is found in the server path.
								{
									index = index + "msxml".Length;
									// Only the single character after the first "msxml" is read,
									// e.g. "C:\Windows\System32\msxml6.dll" gives "6".
									string version = targetContent.Substring(index, 1);

									short majorVersion = Convert.ToInt16(version);
									// See if we're at least at version 6.
									if(majorVersion >= m_minMajVersion)
									{
										result = SystemCheckResult.CreatePassResult(this, Strings.MsxmlCheckPassed);
									}
								}
							}
						}
					}
				}
			}

			if(result == null)
			{
				result = SystemCheckResult.CreateFailResult(this, Strings.MsxmlCheckFailed);
			}

			return result;
		}

		/// <summary>
		/// Resulting for the case of unhandled exception.
		/// </summary>
		public override ISystemCheckResult UnhandledExceptionResult
		{
			get
			{
				// Same fail result as a normal failed check.
				return SystemCheckResult.CreateFailResult(this, Strings.MsxmlCheckFailed);
			}
		}
	}
}
