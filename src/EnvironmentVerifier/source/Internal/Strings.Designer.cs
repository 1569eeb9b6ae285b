namespace Sage.Environment.Verification.Internal {
    using System;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Sage.Environment.Verification.Internal.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DesktopUpgradeCheckTitle {
            get {
                return ResourceManager.GetString("DesktopUpgradeCheckTitle", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeCopiedException {
            get {
                return ResourceManager.GetString("DesktopUpgradeCopiedException", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeCopiedSuccessful {
            get {
                return ResourceManager.GetString("DesktopUpgradeCopiedSuccessful", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeCopyFound {
            get {
                return ResourceManager.GetString("DesktopUpgradeCopyFound", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeFailed {
            get {
                return ResourceManager.GetString("DesktopUpgradeFailed", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeHeaderItem {
            get {
                return ResourceManager.GetString("DesktopUpgradeHeaderItem", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeMovedException {
            get {
                return ResourceManager.GetString("DesktopUpgradeMovedException", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeMovedSuccessful {
            get {
                return ResourceManager.GetString("DesktopUpgradeMovedSuccessful", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeMoveFound {
            get {
                return ResourceManager.GetString("DesktopUpgradeMoveFound", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradeNotFound {
            get {
                return ResourceManager.GetString("DesktopUpgradeNotFound", resourceCulture);
            }
        }
        
        internal static string DesktopUpgradePassed {
            get {
                return ResourceManager.GetString("DesktopUpgradePassed", resourceCulture);
            }
        }
        
        internal static string EventLogOverflowPolicyNotSet {
            get {
                return ResourceManager.GetString("EventLogOverflowPolicyNotSet", resourceCulture);
            }
        }
        
        internal static string EventLogSourceCheckFailed {
            get {
                return ResourceManager.GetString("EventLogSourceCheckFailed", resourceCulture);
            }
        }
        
        internal static string EventLogSourceCheckPassed {
            get {
                return ResourceManager.GetString("EventLogSourceCheckPassed", resourceCulture);
            }
        }
        
        internal static string EventLogSourceCheckTitle {
            get {
                return ResourceManager.GetString("EventLogSourceCheckTitle", resourceCulture);
            }
        }
        
        internal static string EventLogSourceDoesNotExist {
            get {
                return ResourceManager.GetString("EventLogSourceDoesNotExist", resourceCulture);
            }
        }
        
        internal static string EventLogSourceNotPartOfSageLog {
            get {
                return ResourceManager.GetString("EventLogSourceNotPartOfSageLog", resourceCulture);
            }
        }
        
        internal static string EventLogSourcesXml {
            get {
                return ResourceManager.GetString("EventLogSourcesXml", resourceCulture);
            }
        }
        
        internal static string FailedToCreateObjectInstanceFormat {
            get {
                return ResourceManager.GetString("FailedToCreateObjectInstanceFormat", resourceCulture);
            }
        }
        
        internal static string FailedToGetTypeFormat {
            get {
                return ResourceManager.GetString("FailedToGetTypeFormat", resourceCulture);
            }
        }
        
        internal static string FileExistsFormat {
            get {
                return ResourceManager.GetString("FileExistsFormat", resourceCulture);
            }
        }
        
        internal static string MsxmlCheckFailed {
            get {
                return ResourceManager.GetString("MsxmlCheckFailed", resourceCulture);
            }
        }
        
        internal static string MsxmlCheckPassed {
            get {
                return ResourceManager.GetString("MsxmlCheckPassed", resourceCulture);
            }
        }
        
        internal static string MsxmlCheckTitle {
            get {
                return ResourceManager.GetString("MsxmlCheckTitle", resourceCulture);
            }
        }
        
        internal static string OdbcCheckPassed {
            get {
                return ResourceManager.GetString("OdbcCheckPassed", resourceCulture);
            }
        }
        
        internal static string OdbcCheckTitle {
            get {
                return ResourceManager.GetString("OdbcCheckTitle", resourceCulture);
            }
        }
        
        internal static string OdbcDsnNotFound {
            get {
                return ResourceManager.GetString("OdbcDsnNotFound", resourceCulture);
            }
        }
        
        internal static string PdfPrintDriverCheckFailed {
            get {
                return ResourceManager.GetString("PdfPrintDriverCheckFailed", resourceCulture);
            }
        }
        
        internal static string PdfPrintDriverCheckPassed {
            get {
                return ResourceManager.GetString("PdfPrintDriverCheckPassed", resourceCulture);
            }
        }
        
        internal static string PdfPrintDriverCheckTitle {
            get {
                return ResourceManager.GetString("PdfPrintDriverCheckTitle", resourceCulture);
            }
        }
        
        internal static string PervasiveEngineNotFound {
            get {
                return ResourceManager.GetString("PervasiveEngineNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveInstalDirNotFound {
            get {
                return ResourceManager.GetString("PervasiveInstalDirNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveLicenseCheckFailed {
            get {
                return ResourceManager.GetString("PervasiveLicenseCheckFailed", resourceCulture);
            }
        }
        
        internal static string PervasiveLicenseCheckPassed {
            get {
                return ResourceManager.GetString("PervasiveLicenseCheckPassed", resourceCulture);
            }
        }
        
        internal static string PervasiveLicenseCheckTitle {
            get {
                return ResourceManager.GetString("PervasiveLicenseCheckTitle", resourceCulture);
            }
        }
        
        internal static string PervasiveRegistryNotFound {
            get {
                return ResourceManager.GetString("PervasiveRegistryNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveRegistryValueNotFound {
            get {
                return ResourceManager.GetString("PervasiveRegistryValueNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveServer64BitEngineVersionNotFound {
            get {
                return ResourceManager.GetString("PervasiveServer64BitEngineVersionNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveServerEngineVersionCheckFailedFormat {
            get {
                return ResourceManager.GetString("PervasiveServerEngineVersionCheckFailedFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveServerEngineVersionNotFound {
            get {
                return ResourceManager.GetString("PervasiveServerEngineVersionNotFound", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingIsCorrectlySetFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingIsCorrectlySetFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingIsIncorrectlySetFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingIsIncorrectlySetFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingIsNotConfiguredCorrectlyFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingIsNotConfiguredCorrectlyFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingsCheckPassedFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingsCheckPassedFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingsCheckTitle {
            get {
                return ResourceManager.GetString("PervasiveSettingsCheckTitle", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingsDetailHeaderFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingsDetailHeaderFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveSettingsDetailItemFormat {
            get {
                return ResourceManager.GetString("PervasiveSettingsDetailItemFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveVersionCheckPassed {
            get {
                return ResourceManager.GetString("PervasiveVersionCheckPassed", resourceCulture);
            }
        }
        
        internal static string PervasiveVersionCheckTitle {
            get {
                return ResourceManager.GetString("PervasiveVersionCheckTitle", resourceCulture);
            }
        }
        
        internal static string PervasiveWorkgroupEngineVersionCheckFailedFormat {
            get {
                return ResourceManager.GetString("PervasiveWorkgroupEngineVersionCheckFailedFormat", resourceCulture);
            }
        }
        
        internal static string PervasiveWorkgroupEngineVersionNotFound {
            get {
                return ResourceManager.GetString("PervasiveWorkgroupEngineVersionNotFound", resourceCulture);
            }
        }
        
        internal static string PrintersCheckFailed {
            get {
                return ResourceManager.GetString("PrintersCheckFailed", resourceCulture);
            }
        }
        
        internal static string PrintersCheckNoPrintersFailed {
            get {
                return ResourceManager.GetString("PrintersCheckNoPrintersFailed", resourceCulture);
            }
        }
        
        internal static string PrintersCheckNoPrintersResolution {
            get {
                return ResourceManager.GetString("PrintersCheckNoPrintersResolution", resourceCulture);
            }
        }
        
        internal static string PrintersCheckPassed {
            get {
                return ResourceManager.GetString("PrintersCheckPassed", resourceCulture);
            }
        }
        
        internal static string PrintersCheckTitle {
            get {
                return ResourceManager.GetString("PrintersCheckTitle", resourceCulture);
            }
        }
        
        internal static string ReinstallPervasiveResolution {
            get {
                return ResourceManager.GetString("ReinstallPervasiveResolution", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_CouldNotResolveServerFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_CouldNotResolveServerFormat" +
                        "", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_FixCouldNotResolveServerFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_FixCouldNotResolveServerFormat" +
                        "", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_FixNetworkUnavailable {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_FixNetworkUnavailable", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_FixServerModePingServiceNotRespondingFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_FixServerModePingServiceNotRespon" +
                        "dingFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_FixServerNotRespondingFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_FixServerNotRespondingFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_NetworkUnavailableFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_NetworkUnavailableFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_ServerModePingServiceNotRespondingFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_ServerModePingServiceNotRespondi" +
                        "ngFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckFailed_ServerNotRespondingFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckFailed_ServerNotRespondingFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckPassedFormat {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckPassedFormat", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckSkipped {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckSkipped", resourceCulture);
            }
        }
        
        internal static string RemoteSageServiceHostConnectivityCheckTitle {
            get {
                return ResourceManager.GetString("RemoteSageServiceHostConnectivityCheckTitle", resourceCulture);
            }
        }
        
        internal static string SageSolvinorOfficeRequiredConfiguration {
            get {
                return ResourceManager.GetString("SageSolvinorOfficeRequiredConfiguration", resourceCulture);
            }
        }
        
        internal static string ShortcutsCheckTitle {
            get {
                return ResourceManager.GetString("ShortcutsCheckTitle", resourceCulture);
            }
        }
        
        internal static string SystemDirectoryKey {
            get {
                return ResourceManager.GetString("SystemDirectoryKey", resourceCulture);
            }
        }
        
        internal static string SolvinorRegistryCheckFailed {
            get {
                return ResourceManager.GetString("SolvinorRegistryCheckFailed", resourceCulture);
            }
        }
        
        internal static string SolvinorRegistryCheckPassed {
            get {
                return ResourceManager.GetString("SolvinorRegistryCheckPassed", resourceCulture);
            }
        }
        
        internal static string SolvinorRegistryCheckTitle {
            get {
                return ResourceManager.GetString("SolvinorRegistryCheckTitle", resourceCulture);
            }
        }
        
        internal static string SolvinorSubKey {
            get {
                return ResourceManager.GetString("SolvinorSubKey", resourceCulture);
            }
        }
        
        internal static string UnableToStartDTISession {
            get {
                return ResourceManager.GetString("UnableToStartDTISession", resourceCulture);
            }
        }
    }
}
