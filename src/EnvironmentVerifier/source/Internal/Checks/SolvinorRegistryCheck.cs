/*
 * Reports the Solvinor registry tree under HKEY_LOCAL_MACHINE without changing it. DoExecute opens
 * the root key read-only and hands it to ReportKey. ReportKey recurses through the subkeys,
 * writing a header and one named value item for each key that has values. FormatRegistryValue
 * turns each value into text according to its kind. The check passes whatever is found, including
 * when the root key is missing.
 */
using System;
using Sage.Environment.Verification.ObjectModel;
using Microsoft.Win32;
using System.Text;

namespace Sage.Environment.Verification.Internal
{
    /// <summary>
    /// Solvinor registry check. This check reports the values found under the Solvinor
    /// registry key and its sub keys.
    /// </summary>
    [ExecutionContextCondition(ExecutionContext.Desktop | ExecutionContext.DesktopAndOnlineServices | ExecutionContext.ThinClient)]
    sealed class SolvinorRegistryCheck : SystemCheck
    {
        /// <summary>
        /// Instantiates a new instance of SolvinorRegistryCheck.
        /// </summary>
        public SolvinorRegistryCheck() : base(Strings.SolvinorRegistryCheckTitle)
        {
        }

        /// <summary>
        /// Execute the check.
        /// </summary>
        protected override ISystemCheckResult DoExecute()
        {
            // OpenSubKey returns null for a missing key; ReportKey then does nothing, and the
            // check still passes.
            using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(Constants.SolvinorRegistryKey, false))
            {
                ReportKey(rootKey);
            }

            return SystemCheckResult.CreatePassResult(this, Strings.SolvinorRegistryCheckPassed);
        }

        /// <summary>
        /// Binary values become space-separated hex pairs: bytes 0x01 and 0xAB give "01 AB".
        /// Multi-string values are joined with commas: "a" and "b" give "a,b". Every other kind
        /// uses ToString, so a DWORD of 10 gives "10".
        /// </summary>
        private string FormatRegistryValue(RegistryKey key, string name)
        {
            switch (key.GetValueKind(name))
            {
                case RegistryValueKind.Binary:
                    {
                        byte[] value = (byte[])key.GetValue(name);
                        StringBuilder txt = new StringBuilder();

                        for (int i = 0; i < value.Length; i++)
                        {
                            if (i != 0)
                            {
                                txt.Append(@" ");
                            }

                            // X2 pads each byte to two uppercase hex digits, so 5 prints as "05".
                            txt.Append(string.Format(@"{0:X2}", value[i]));
                        }

                        return txt.ToString();
                    }

                case RegistryValueKind.MultiString:
                    {
                        string[] value = (string[])key.GetValue(name);
                        StringBuilder txt = new StringBuilder();

                        for (int i = 0; i < value.Length; i++)
                        {
                            if (i != 0)
                            {
                                txt.Append(@",");
                            }

                            txt.Append(value[i]);
                        }

                        return txt.ToString();
                    }

                default:
                    return key.GetValue(name).ToString();
            }
        }

        private void ReportKey(RegistryKey key)
        {
            if (key != null)
            {
                string[] keyValueNames = key.GetValueNames();
                // A key with no values gets no header, but its subkeys are still visited below.
                if (keyValueNames.GetLength(0) > 0)
                {
                    AddDetailsHeaderItem(key.Name);

                    foreach (string valueName in keyValueNames)
                    {
                        // An empty value name is the key's default value, which is labelled
                        // "(Default)".
                        if (!string.IsNullOrEmpty(valueName))
                        {
                            AddDetailsNamedValueItem(valueName, FormatRegistryValue(key, valueName));
                        }
                        else
                        {
                            AddDetailsNamedValueItem("(Default)", FormatRegistryValue(key, valueName));
                        }
                    }
                }

                string[] subKeyNames = key.GetSubKeyNames();
                // Matching is a case-insensitive prefix test, so names that merely start with
                // either string, such as "WindowPlacement2", are also skipped.
                foreach (string subKeyName in subKeyNames)
                {
                    // Skip the controlbar and windowplacement entries
                    if (subKeyName.StartsWith(Constants.ControlBarKeyName, StringComparison.OrdinalIgnoreCase) || subKeyName.StartsWith("WindowPlacement", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Each child key is disposed once its whole subtree has been reported;
                    // recursion depth equals the nesting depth of the keys.
                    using (RegistryKey childKey = key.OpenSubKey(subKeyName, false))
                    {
                        ReportKey(childKey);
                    }
                }
            }
        }
    }
}
