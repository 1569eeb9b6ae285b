/*
 * Reads service host settings from an XML configuration file. The file path is either passed in or
 * taken from the "ConfigFile" value under the library's HKEY_LOCAL_MACHINE registry key. Each
 * property loads lazily: while its cached value is empty, it reloads the whole file through
 * GetConfigurationNavigator, selects its node with an XPath query and caches the result.
 * Properties do not share a loaded document, so each one reads the file at least once, and a
 * missing node causes a fresh read on every access. XML fragments are returned with double quotes
 * changed to single quotes.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;


namespace Sage.LinkedSourceCodeFiles.LS1.ServiceHost {

    internal class ConfigReader {
        /// <summary>
        /// Set once by a constructor and read by each file load.
        /// </summary>
        private string _filePath;

        private string _installPluginXmlFragment;
        private List<string> _typeRegistryXmlFragments;
        private string _cryptoAlgorithmName;
        private string _keyFileUrl;
        private string _workstationModePortNumber;
        private string _serverModePortNumber;

        public ConfigReader() {
            // This overload opens the key read-only.
            using (RegistryKey lpKey = Registry.LocalMachine.OpenSubKey(LibraryConstants.LibraryRegistryKeyName)) {
                if (lpKey != null) {
                    this._filePath = lpKey.GetValue("ConfigFile").ToString();
                }
            }
        }

        public ConfigReader(string filePath) {
            this._filePath = filePath;
        }

        public string InstallPluginXmlFragment {
            get {
                // The cache test is IsNullOrEmpty, so an absent node or an empty value is looked
                // up again on each call.
                if (string.IsNullOrEmpty(this._installPluginXmlFragment)) {
                    XPathNavigator lpInstallPluginNavigator = this.GetConfigurationNavigator().SelectSingleNode("//ServiceHostConfig/InstallPlugin/TypeInstance");

                    if (lpInstallPluginNavigator != null) {
                        // For example, <TypeInstance type="X"/> is returned as <TypeInstance
                        // type='X'/>.
                        this._installPluginXmlFragment = lpInstallPluginNavigator.OuterXml.Replace('"', '\'');
                    }
                }

                return this._installPluginXmlFragment;
            }
        }

        public ReadOnlyCollection<string> TypeRegistryXmlFragments {
            get {
                // Unlike the string properties, this one caches on null, so a file with no
                // TypeRegistry nodes yields an empty list that is stored and not reread.
                if (this._typeRegistryXmlFragments == null) {
                    this._typeRegistryXmlFragments = new List<string>();
                    XPathNodeIterator lpTypeRegistryNodeIterator = this.GetConfigurationNavigator().Select("//ServiceHostConfig/TypeRegistry");

                    if (lpTypeRegistryNodeIterator.Count != 0) {
                        while (lpTypeRegistryNodeIterator.MoveNext()) {
                            this._typeRegistryXmlFragments.Add(lpTypeRegistryNodeIterator.Current.OuterXml.Replace('"', '\''));
                        }
                    }
                }

                // Callers get a read-only wrapper over the cached list and cannot add to it.
                return this._typeRegistryXmlFragments.AsReadOnly();
            }
        }

        public string CryptoAlgorithmName {
            get {
                if (string.IsNullOrEmpty(this._cryptoAlgorithmName)) {
                    XPathNavigator lpAlgorithmNodeNavigator = this.GetConfigurationNavigator().SelectSingleNode("//ServiceHostConfig/Remoting/CryptoAlgorithmName");

                    if (lpAlgorithmNodeNavigator != null) {
                        // The XPathNavigator Value of an element is the concatenated text of all
                        // its descendants.
                        this._cryptoAlgorithmName = lpAlgorithmNodeNavigator.Value;
                    }
                }

                return this._cryptoAlgorithmName;
            }
        }

        public string KeyFileUrl {
            get {
                if (string.IsNullOrEmpty(this._keyFileUrl)) {
                    XPathNavigator lpKeyFileUrlNodeNavigator = this.GetConfigurationNavigator().SelectSingleNode("//ServiceHostConfig/Remoting/KeyFileUrl");

                    if (lpKeyFileUrlNodeNavigator != null) {
                        this._keyFileUrl = lpKeyFileUrlNodeNavigator.Value;
                    }
                }

                return this._keyFileUrl;
            }
        }

        /// <summary>
        /// Port numbers are returned as the raw text of the node, without parsing or range checks.
        /// </summary>
        public string WorkstationModePortNumber {
            get {
                if (string.IsNullOrEmpty(this._workstationModePortNumber)) {
                    XPathNavigator lpWorkstationPorNumberNodeNavigator = this.GetConfigurationNavigator().SelectSingleNode("//ServiceHostConfig/Remoting/WorkstationModePortNumber");

                    if (lpWorkstationPorNumberNodeNavigator != null) {
                        this._workstationModePortNumber = lpWorkstationPorNumberNodeNavigator.Value;
                    }
                }

                return this._workstationModePortNumber;
            }
        }

        public string ServerModePortNumber {
            get {
                if (string.IsNullOrEmpty(this._serverModePortNumber)) {
                    XPathNavigator lpServerPortNumberNodeNavigator = this.GetConfigurationNavigator().SelectSingleNode("//ServiceHostConfig/Remoting/ServerModePortNumber");

                    if (lpServerPortNumberNodeNavigator != null) {
                        this._serverModePortNumber = lpServerPortNumberNodeNavigator.Value;
                    }
                }

                return this._serverModePortNumber;
            }
        }

        /// <summary>
        /// "//" in the callers' queries matches ServiceHostConfig at any depth in the document.
        /// </summary>
        private XPathNavigator GetConfigurationNavigator() {
            XmlDocument lpDoc = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            lpDoc.XmlResolver = null;

            // Errors from a missing file or malformed XML are not caught here and surface from
            // whichever property triggered the load.
            lpDoc.Load(this._filePath);

            return lpDoc.CreateNavigator();
        }
    }
}
