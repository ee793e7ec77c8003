/*
 * Finds and checks add-in updates using the loader manifest (adxloader.dll.manifest) in the add-in
 * folder and a version_info.xml file published at an installation location. CheckForUpdates reads
 * the installation URL, current version, language and fallback URLs from the manifest. It then
 * fetches version_info.xml from the URL, or copies it when the location is a file path, into
 * InternetCache\Low, applies the signature rules, and asks GetLatestUpdateVersion for the
 * installer path of the newest suitable version. GetSafeUpdaterUrl fetches and checks the file the
 * same way but lists the updater files of the current version. Other helpers decide update
 * eligibility from MSI and Windows role state, compare dotted versions and test directory write
 * rights.
 */
namespace ObroVik.Projects.Common {
#pragma warning disable CS0618
    internal partial class Utilities : System.MarshalByRefObject , System.IDisposable {
        /// <summary>
        /// Opens the manifest in appDir and reads two values from it. The first loaderSettings
        /// element's privileges attribute sets elevated to true unless it matches "user"; if the
        /// element or attribute is missing, the caller's value is left as it was. The return value
        /// is the value of the first child of the productCode element under the first element named
        /// by installerAttributeName. A missing file, element or child gives an empty string.
        /// </summary>
        private static string GetProductCode(string appDir, ref bool elevated) {
            string path = System.IO.Path.Combine(appDir, "adxloader.dll.manifest");
            if (System.IO.File.Exists(path)) {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                System.Xml.XmlTextReader xmlTextReader = null;
                try {
                    // The reader is closed in the finally block, so the manifest file handle is
                    // released even when Load throws; the exception still reaches the caller.
                    xmlTextReader = new System.Xml.XmlTextReader(path);
                    xmlDocument.Load(xmlTextReader);
                }
                finally {
                    if (xmlTextReader != null) {
                        xmlTextReader.Close();
                    }
                }
                System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("loaderSettings");
                if (xmlNodeList.Count > 0) {
                    System.Xml.XmlAttribute privilegesAttribute = xmlNodeList[0].Attributes["privileges"];
                    if (privilegesAttribute != null) {
                        elevated = !CompareOBDELIXStrings(privilegesAttribute.Value, "user");
                    }
                }
                // Only the first installer element counts; any later ones are ignored.
                xmlNodeList = xmlDocument.GetElementsByTagName(installerAttributeName);
                if (xmlNodeList.Count > 0) {
                    System.Xml.XmlNode installerNode = xmlNodeList[0];
                    System.Xml.XmlElement productCodeElement = installerNode["productCode"];
                    if ((productCodeElement != null) && productCodeElement.HasChildNodes) {
                        return productCodeElement.FirstChild.Value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the same privileges test as GetProductCode, but on a manifest path the caller
        /// gives. The result is true only when loaderSettings has a privileges attribute that does
        /// not match "user". A missing file, element or attribute returns false.
        /// </summary>
        public static bool IsInstalledForAllUsers(string manifestFile) {
            if (System.IO.File.Exists(manifestFile)) {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                System.Xml.XmlTextReader xmlTextReader = null;
                try {
                    // Load errors on a malformed manifest are not caught here and reach the caller
                    // after the reader is closed.
                    xmlTextReader = new System.Xml.XmlTextReader(manifestFile);
                    xmlDocument.Load(xmlTextReader);
                }
                finally {
                    if (xmlTextReader != null) {
                        xmlTextReader.Close();
                    }
                }
                System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("loaderSettings");
                if (xmlNodeList.Count > 0) {
                    System.Xml.XmlAttribute privilegesAttribute = xmlNodeList[0].Attributes["privileges"];
                    if (privilegesAttribute != null) {
                        if (!CompareOBDELIXStrings(privilegesAttribute.Value, "user"))
                            return true;
                        else
                            return false;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Takes the directory of the assembly that defines the module's runtime type, converting
        /// its CodeBase to a local path, and delegates to the appDir overload.
        /// </summary>
        private static string GetInstallationUrl(object module, string url, ref string version, ref string language, ref string additionalUrls) {
            return GetInstallationUrl(System.IO.Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)), url, ref version, ref language, ref additionalUrls);
        }
        
        private static string GetInstallationUrl(string appDir, string url, ref string version, ref string language, ref string additionalUrls) {
            string path = System.IO.Path.Combine(appDir, "adxloader.dll.manifest");
            if (System.IO.File.Exists(path)) {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                System.Xml.XmlTextReader xmlTextReader = null;
                try {
                    xmlTextReader = new System.Xml.XmlTextReader(path);
                    xmlDocument.Load(xmlTextReader);
                }
                finally {
                    if (xmlTextReader != null) {
                        xmlTextReader.Close();
                    }
                }
                System.Xml.XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName(installerAttributeName);
                if (xmlNodeList.Count > 0) {
                    System.Xml.XmlNode installerNode = xmlNodeList[0];
                    System.Xml.XmlElement temp = installerNode["version"];
                    if ((temp != null) && temp.HasChildNodes) {
                            version = temp.FirstChild.Value;
                    }
                    temp = installerNode["language"];
                    if ((temp != null) && temp.HasChildNodes) {
                        language = temp.FirstChild.Value;
                    }
                    // A caller-supplied url always wins over the manifest's installationUrl.
                    // Version and language are still refreshed from the manifest either way.
                    if (string.IsNullOrEmpty(url)) {
                        temp = installerNode["installationUrl"];
                        if ((temp != null) && temp.HasChildNodes) {
                            url = temp.FirstChild.Value;
                        }
                    }
                    // This is kept as one raw string; CheckForUpdates later splits it on
                    // semicolons into fallback locations.
                    temp = installerNode["additionalInstallationUrls"];
                    if ((temp != null) && temp.HasChildNodes) {
                        additionalUrls = temp.FirstChild.Value;
                    }
                }
            }
            return url;
        }
        
        /// <summary>
        /// Mirrors the appDir overload below but locates the manifest through the module. Because
        /// elevated starts as true, it stays true if the product-code lookup never changes it.
        /// </summary>
        public static bool IsUpdatable(object module) {
            if (IsNetworkDeployed(module)) {
                System.Security.Principal.WindowsPrincipal currentWindowsPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                bool elevated = true;
                string productCode = GetProductCode(module, ref elevated);
                if (!System.String.IsNullOrEmpty(productCode)) {
                    if (currentWindowsPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)) {
                        uint dwSid = 0;
                        // Calls MsiEnumProductsEx for index 0 with null output buffers. Any return
                        // code other than ERROR_SUCCESS counts as updatable. Only on success does
                        // IsProductInstalled decide.
                        Utilities.MsiError ret = MsiEnumProductsEx(productCode, "s-1-1-0", 7u, 0, System.IntPtr.Zero, System.IntPtr.Zero, null, ref dwSid);
                        if (ret != Utilities.MsiError.ERROR_SUCCESS) {
                            return true;
                        }
                        return IsProductInstalled(productCode);
                    }  
                    else if (System.Environment.OSVersion.Version.Major >= 6) {
                        return true;
                    }
                    else {
                        // On older Windows, a non-administrator can update only when the
                        // manifest's privileges attribute is "user". A missing attribute leaves
                        // elevated true and yields false.
                        return !elevated;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Returns false unless IsNetworkDeployed accepts appDir and the manifest yields a
        /// non-empty product code. Administrators go through the MSI check. Non-administrators on
        /// major version 6 or later get true. Everyone else gets true only when the manifest
        /// declares user privileges, because elevated starts true and only a privileges attribute
        /// can clear it.
        /// </summary>
        public static bool IsUpdatable(string appDir) {
            if (IsNetworkDeployed(appDir)) {
                System.Security.Principal.WindowsPrincipal currentWindowsPrincipal = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent());
                bool elevated = true;
                string productCode = GetProductCode(appDir, ref elevated);
                if (!System.String.IsNullOrEmpty(productCode)) {
                    if (currentWindowsPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator)) {
                         uint dwSid = 0;
                        Utilities.MsiError ret = MsiEnumProductsEx(productCode, "s-1-1-0", 7u, 0, System.IntPtr.Zero, System.IntPtr.Zero, null, ref dwSid);
                        if (ret != Utilities.MsiError.ERROR_SUCCESS) {
                            return true;
                        }
                        return IsProductInstalled(productCode);
                    }  
                    else if (System.Environment.OSVersion.Version.Major >= 6) {
                        return true;
                    }
                    else {
                        return !elevated;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Passes empty url and appDir and null version and language. CheckForUpdates then takes
        /// every value from the manifest beside the module's assembly, including any fallback URLs.
        /// </summary>
        public static string CheckForUpdates(object module, System.Net.IWebProxy proxy ,out CTVersionInfo versionInfo) {
            return CheckForUpdates(module, string.Empty, proxy, string.Empty, out versionInfo, null, null);
        }

        /// <summary>
        /// Resolves the add-in directory from the module's assembly CodeBase in the same way as
        /// GetInstallationUrl.
        /// </summary>
        public static bool IsManifestSigned(object module) {
            return IsManifestSigned(System.IO.Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase)));
        }

        /// <summary>
        /// Returns true only when the manifest has exactly one element named Signature. A file with
        /// none or with two returns false, as does a missing manifest. Unlike the other readers
        /// here, this one loads through XmlDocument.Load(path) directly.
        /// </summary>
        public static bool IsManifestSigned(string appDir) {
            string path = System.IO.Path.Combine(appDir, "adxloader.dll.manifest");
            if (System.IO.File.Exists(path)) {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.Load(path);
                return xmlDocument.GetElementsByTagName("Signature").Count == 1;
            }
            return false;
        }
        
        /// <summary>
        /// Returns the installer or web-page URL of a newer version, or an empty string. A named
        /// mutex built from the module's type name lets only the call that creates it do the check.
        /// If the mutex already exists, the createdNew flag stored in ownerNativeAutoUpdateMutex is
        /// false and the method returns empty at once. versionInfo starts as CTVersionInfo.Empty
        /// and is filled only when a newer version is chosen.
        /// </summary>
        public static string CheckForUpdates(object module, string url, System.Net.IWebProxy proxy, string appDir, out CTVersionInfo versionInfo, string currentVersion, string currentLanguage) {
            versionInfo = CTVersionInfo.Empty;
            bool wasFallback = false;
            using (System.Threading.Mutex nativeAutoUpdateMutex = new System.Threading.Mutex(false, "OBDELIX.ClickTwice.AutoUpdate_" + module.GetType().FullName, out ownerNativeAutoUpdateMutex))
            {
                if (ownerNativeAutoUpdateMutex)
                {
                    string location;
                    string temp = string.Empty;
                    System.Collections.Generic.List<string> additionalLocations = new System.Collections.Generic.List<string>();

                    // Null inputs become empty strings, so the IsNullOrEmpty test below treats
                    // null and "" alike.
                    string version = string.IsNullOrEmpty(currentVersion) ? string.Empty : currentVersion;
                    string language = string.IsNullOrEmpty(currentLanguage) ? string.Empty : currentLanguage;
                    string versionInfoFile = string.Empty;

                    // The manifest is read only when the URL, version or language is missing. When
                    // all three are given, location is the caller's url and the fallback list
                    // stays empty, so a failure is rethrown with no retry.
                    if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(version) || string.IsNullOrEmpty(language))
                    {
                        if (string.IsNullOrEmpty(appDir))
                            location = GetInstallationUrl(module, url, ref version, ref language, ref temp);
                        else
                            location = GetInstallationUrl(appDir, url, ref version, ref language, ref temp);

                        // Turns the semicolon list into trimmed fallback locations and skips empty
                        // items. For example, "a ; ;b" gives [a, b].
                        if (!string.IsNullOrEmpty(temp))
                        {
                            string[] parts = temp.Split(';');
                            string trimedLocation;
                            foreach (string additionalLocation in parts)
                            {
                                trimedLocation = additionalLocation.Trim();
                                if(!string.IsNullOrEmpty(trimedLocation))
                                    additionalLocations.Add(trimedLocation);
                            }
                        }
                    }
                    else
                        location = url;
                    
                    // Each pass tries the current location. If the pass throws, or finds no usable
                    // version_info.xml, the next fallback location is taken from the front of the
                    // list. An exception is rethrown only when no fallback is left. If the list
                    // runs out without a result, the loop breaks and the method returns empty.
                    while(true) {
                        try {
                            // An empty location is skipped without error and goes straight to the
                            // fallback step.
                            if (!string.IsNullOrEmpty(location)) {
                                // ParseTargetLocation can rewrite location through ref. Web-site
                                // targets are downloaded through the proxy; any other kind is
                                // treated as a file-system path and copied. Both write to the same
                                // InternetCache\Low\version_info.xml, overwriting an older copy.
                                if (ParseTargetLocation(ref location, null) == PublishType.WebSite) {
                                    string infoLocation = PathUtil.CombineUrl(location, "version_info.xml");
                                    string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache);
                                    root = System.IO.Path.Combine(root, "Low");
                                    // The Low folder is created when absent, because both
                                    // DownloadFile and File.Copy need the target directory to
                                    // exist.
                                    if (!System.IO.Directory.Exists(root))
                                        System.IO.Directory.CreateDirectory(root);
                                    root = System.IO.Path.Combine(root, "version_info.xml");
                                    DownloadFile(infoLocation, root, proxy);
                                    versionInfoFile = root;
                                }
                                else {
                                    string infoLocation = System.IO.Path.Combine(location, "version_info.xml");
                                    string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache);
                                    root = System.IO.Path.Combine(root, "Low");
                                    if (!System.IO.Directory.Exists(root))
                                        System.IO.Directory.CreateDirectory(root);
                                    root = System.IO.Path.Combine(root, "version_info.xml");
                                    System.IO.File.Copy(infoLocation, root, true);
                                    versionInfoFile = root;
                                }

                                // A signed manifest requires a signed version_info.xml, and any
                                // signed version_info.xml must verify, whether or not the manifest
                                // is signed. If neither is signed, the file is accepted. The
                                // CryptographicException thrown here is caught by the loop's
                                // catch, so a fallback location is still tried when one remains.
                                if (System.IO.File.Exists(versionInfoFile)) {
                                    // Check for valid version_info.xml Signature
                                    bool dllManifestSigned;
                                    if (string.IsNullOrEmpty(appDir))
                                        dllManifestSigned = IsManifestSigned(module);
                                    else
                                        dllManifestSigned = IsManifestSigned(appDir);
                                    bool versionInfoSigned = Signer.IsXMLFileSigned(versionInfoFile);
                                    if (dllManifestSigned && !versionInfoSigned)
                                        throw new System.Security.Cryptography.CryptographicException("Verification failed: No signature was found in the 'version_info.xml' file.");
                                    if (versionInfoSigned && !Signer.VerifyXml(versionInfoFile))
                                        throw new System.Security.Cryptography.CryptographicException("Verification failed: The signature of the 'version_info.xml' file is not valid.");
                                    
                                    // Passes the manifest's current version and language so that
                                    // only versions newer than the installed one are considered.
                                    string result = GetLatestUpdateVersion(versionInfoFile, version, language, ref versionInfo);
                                    if (wasFallback && !string.IsNullOrEmpty(result)) {
                                        string[] parts = result.Split(new char [] {'\\', '/'}, System.StringSplitOptions.RemoveEmptyEntries);
                                        if(parts.Length > 3) {
                                            result = location;
                                            while(result.Length > 0 && result[result.Length - 1] == '\\')
                                                result = result.Substring(0, result.Length - 1);
                                            while(result.Length > 0 && result[result.Length - 1] == '/')
                                                result = result.Substring(0, result.Length - 1);
                                            bool url_mode = result.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || result.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase);
                                            for(int i = 3; i >= 1; i--) {
                                                result += url_mode ? "/" : "\\";
                                                result += parts[parts.Length - i];
                                            }
                                        }
                                    }
                                    // A failure to delete the temporary copy is ignored so that
                                    // the result is still returned.
                                    try {
                                        System.IO.File.Delete(versionInfoFile);
                                    }
                                    catch {
                                    }

                                    return result;
                                }
                            }
                        }
                        catch (System.Exception) {
                            // A bare throw keeps the original stack trace when the last location
                            // fails.
                            if (additionalLocations.Count == 0)
                                throw;
                        }
                        // Fallbacks are used in the order they appear in the manifest, and each
                        // one is tried at most once.
                        if (additionalLocations.Count > 0) {
                            wasFallback = true;
                            location = additionalLocations[0];
                            additionalLocations.RemoveAt(0);
                        }
                        else {
                            break;
                        }
                    }
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Returns the updater file locations for the exact current version, or null. Both
        /// currentVersion and currentLanguage are required. There is no manifest lookup, no
        /// fallback list and no mutex, so download, copy, parse and verification errors all reach
        /// the caller. updaterHash is null unless at least one updater file has a hash.
        /// </summary>
        public static string[] GetSafeUpdaterUrl(object module, string url, System.Net.IWebProxy proxy, string currentVersion, string currentLanguage, out string[] updaterHash, out bool signed) {
            updaterHash = null;
            signed = false;
            if (string.IsNullOrEmpty(currentVersion)) {
                return null;
            }
            if (string.IsNullOrEmpty(currentLanguage)) {
                return null;
            }
            string location;
            string version = currentVersion;
            string language = currentLanguage;
            string versionInfoFile = string.Empty;
            location = url;
            if (!string.IsNullOrEmpty(location)) {
                // Here location itself is overwritten with the version_info.xml address. The
                // original folder is not needed again, because file paths come from each version's
                // installationUrl.
                if (ParseTargetLocation(ref location, null) == PublishType.WebSite) {
                    location = PathUtil.CombineUrl(location, "version_info.xml");
                    string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache);
                    root = System.IO.Path.Combine(root, "Low");
                    if (!System.IO.Directory.Exists(root))
                        System.IO.Directory.CreateDirectory(root);
                    root = System.IO.Path.Combine(root, "version_info.xml");
                    DownloadFile(location, root, proxy);
                    versionInfoFile = root;
                }
                else {
                    location = System.IO.Path.Combine(location, "version_info.xml");
                    string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.InternetCache);
                    root = System.IO.Path.Combine(root, "Low");
                    if (!System.IO.Directory.Exists(root))
                        System.IO.Directory.CreateDirectory(root);
                    root = System.IO.Path.Combine(root, "version_info.xml");
                    System.IO.File.Copy(location, root, true);
                    versionInfoFile = root;
                }
                if (System.IO.File.Exists(versionInfoFile)) {
                    // Check for valid version_info.xml Signature
                    bool dllManifestSigned = IsManifestSigned(module);
                    bool versionInfoSigned = Signer.IsXMLFileSigned(versionInfoFile);
                    // signed is set before the checks below, so it reports the manifest's
                    // signature state even when verification then throws.
                    signed = dllManifestSigned;
                    if (dllManifestSigned && !versionInfoSigned)
                        throw new System.Security.Cryptography.CryptographicException("Verification failed: No signature was found in the 'version_info.xml' file.");
                    if (versionInfoSigned && !Signer.VerifyXml(versionInfoFile))
                        throw new System.Security.Cryptography.CryptographicException("Verification failed: The signature of the 'version_info.xml' file is not valid.");
                    
                    // Looks for the version equal to the current one rather than a newer one,
                    // because the updater files belong to the installed release.
                    string[] result = GetUpdaterFilesLocation(versionInfoFile, version, language, out updaterHash);
                    try {
                        System.IO.File.Delete(versionInfoFile);
                    }
                    catch {
                    }
                    return result;
                }
            }
            return null;
        }

        private static int CompareVersions(string versionA, string versionB) {
            string[] versionParts1 = versionA.Split('.');
            string[] versionParts2 = versionB.Split('.');
            if (versionParts1.Length >= 3 && versionParts2.Length >= 3) {
                int majorPart1 = 0;
                int minorPart1 = 0;
                int buildPart1 = 0;
                int revisionPart1 = 0;

                int majorPart2 = 0;
                int minorPart2 = 0;
                int buildPart2 = 0;
                int revisionPart2 = 0;

                try {
                    majorPart1 = System.Convert.ToInt32(versionParts1[0]);
                    minorPart1 = System.Convert.ToInt32(versionParts1[1]);
                    buildPart1 = System.Convert.ToInt32(versionParts1[2]);
                    if (versionParts1.Length > 3)
                        revisionPart1 = System.Convert.ToInt32(versionParts1[3]);

                    majorPart2 = System.Convert.ToInt32(versionParts2[0]);
                    minorPart2 = System.Convert.ToInt32(versionParts2[1]);
                    buildPart2 = System.Convert.ToInt32(versionParts2[2]);
                    if (versionParts2.Length > 3)
                        revisionPart2 = System.Convert.ToInt32(versionParts2[3]);
                }
                catch {
                }

                if (majorPart1 == majorPart2 && minorPart1 == minorPart2 && buildPart1 == buildPart2 && revisionPart1 == revisionPart2) {
                    return 0;
                }
                else if (majorPart1 > majorPart2) {
                    return 1;
                }
                else if (majorPart1 == majorPart2) {
                    if (minorPart1 > minorPart2) {
                        return 1;
                    }
                    else if (minorPart1 == minorPart2) {
                        if (buildPart1 > buildPart2) {
                            return 1;
                        }
                        else if (buildPart1 == buildPart2 && revisionPart1 > revisionPart2) {
                            return 1;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads version_info.xml with external resolution turned off and picks the newest enabled
        /// version above currentVersion. It examines only the first product element whose language
        /// matches. Edition limits come from that product's entry for the current version. If
        /// nothing matches and the language is neither "3072" nor "0", it retries on the first
        /// product tagged "3072" or "0" in multi-language mode. It fills versionInfo from the
        /// chosen version node and returns its web page or installer path, or empty.
        /// </summary>
        private static string GetLatestUpdateVersion(string versionInfoPath, string currentVersion, string language, ref CTVersionInfo versionInfo) {
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            System.Xml.XmlTextReader xmlTextReader = null;
            try {
                xmlTextReader = new System.Xml.XmlTextReader(versionInfoPath);
                xmlTextReader.XmlResolver = null;
                xmlDocument.Load(xmlTextReader);
            }
            finally {
                if (xmlTextReader != null) {
                    xmlTextReader.Close();
                }
            }
            System.Xml.XmlElement root = xmlDocument.DocumentElement;
            if (root != null) {
                System.Xml.XmlAttribute tempAttr;
                System.Xml.XmlNode versionNode = null;
            
                tempAttr = root.Attributes["name"];
                // addinName is the root element's name attribute; it later becomes the installer
                // file name <addinName>.exe.
                string addinName = tempAttr.Value;

                if (root.HasChildNodes) {
                System.Xml.XmlNode node;
                System.Xml.XmlNodeList nodes = root.ChildNodes;
                System.Collections.Generic.List<string> supportedEditions = null;
                string latestVersion = currentVersion;
                    for (int i = 0; i < nodes.Count; i++) {
                        node = nodes[i];
                        if (node.NodeType == System.Xml.XmlNodeType.Element && CompareOBDELIXStrings(node.Name, "product")) {
                            tempAttr = node.Attributes["language"];
                            if (tempAttr != null && CompareOBDELIXStrings(tempAttr.Value, language)) {
                                System.Xml.XmlNode productNode;
                                System.Xml.XmlAttribute tempAttribute;
                                System.Xml.XmlNodeList productNodes = node.ChildNodes;
                                // Looks for the first version entry equal to the current version,
                                // only to read its comma-separated supportedEditions. Every break
                                // leaves this inner loop. If preferences or supportedEditions is
                                // missing or empty, supportedEditions stays null and no edition
                                // filter applies.
                                for (int j = 0; j < productNodes.Count; j++) {
                                    productNode = productNodes[j];
                                    if (CompareOBDELIXStrings(productNode.Name, "version")) {
                                        tempAttribute = productNode.Attributes["name"];
                                        if (tempAttribute != null && CompareVersions(tempAttribute.Value, latestVersion) == 0) {
                                            System.Xml.XmlNode preferences = productNode["preferences"];
                                            if (preferences == null || !preferences.HasChildNodes)
                                                break;
                                            System.Xml.XmlNode sEditions = preferences["supportedEditions"];
                                            if (sEditions == null || !sEditions.HasChildNodes)
                                                break;
                                            string supportedEditionsValue = sEditions.FirstChild.Value;
                                            if (string.IsNullOrEmpty(supportedEditionsValue))
                                                break;
                                            supportedEditions = new System.Collections.Generic.List<string>(supportedEditionsValue.Split(','));
                                            break;
                                        }
                                    }
                                }
                                // latestVersion is passed by ref and ends as the version of the
                                // chosen node, or stays currentVersion when no newer version
                                // exists.
                                versionNode = GetVersionNode(node, language, supportedEditions, false, ref latestVersion);
                                // Only the first product element with a matching language is
                                // searched; later products with the same language are ignored.
                                break;
                            }
                        }
                    }

                    // The plain != tests compare exactly, unlike CompareOBDELIXStrings above.
                    // latestVersion is reset because the first pass may have moved it. The edition
                    // list from the first pass, possibly null, is reused here.
                    if (versionNode == null && language != "3072" && language != "0") {
                        latestVersion = currentVersion;
                        for (int i = 0; i < nodes.Count; i++) {
                            node = nodes[i];
                            if (node.NodeType == System.Xml.XmlNodeType.Element && CompareOBDELIXStrings(node.Name, "product")) {
                                tempAttr = node.Attributes["language"];
                                if (tempAttr != null && (CompareOBDELIXStrings(tempAttr.Value, "3072") || CompareOBDELIXStrings(tempAttr.Value, "0"))) {
                                    versionNode = GetVersionNode(node, language, supportedEditions, true, ref latestVersion);
                                    break;
                                }
                            }
                        }
                    }

                    // language is replaced by the chosen node's parent product language. After a
                    // fallback match, the URL path therefore uses "3072" or "0" rather than the
                    // requested language.
                    if (versionNode != null) {
                        // Different language
                        tempAttr = versionNode.ParentNode.Attributes["language"];
                        language = tempAttr.Value;
                        versionInfo.Language = language;
                        // Update type:
                        tempAttr = versionNode.Attributes["updateType"];
                        if (tempAttr != null) {
                            versionInfo.UpdateType = tempAttr.Value;
                        }
                        // InstallationUrl
                        tempAttr = versionNode.Attributes["installationUrl"];
                        if (tempAttr != null) {
                            versionInfo.InstallationUrl = tempAttr.Value;
                        }
                        // ProductCode
                        tempAttr = versionNode.Attributes["productCode"];
                        if (tempAttr != null) {
                            versionInfo.ProductCode = tempAttr.Value;
                        }
                        // MSI Component
                        tempAttr = versionNode.Attributes["component"];
                        if (tempAttr != null) {
                            versionInfo.MSIComponent = tempAttr.Value;
                        }
                        // Supported languages
                        tempAttr = versionNode.Attributes["languages"];
                        if (tempAttr != null) {
                            versionInfo.SupportedLanguages = tempAttr.Value;
                        }
                        // Edition
                        tempAttr = versionNode.Attributes["edition"];
                        if (tempAttr != null) {
                            versionInfo.Edition = tempAttr.Value;
                        }
                        // Scope
                        tempAttr = versionNode.Attributes["scope"];
                        if (tempAttr != null) {
                            versionInfo.Scope = tempAttr.Value;
                        }
                        // Content
                        versionInfo.Content = versionNode.OuterXml;

                        // If the node has no updateType attribute, nothing is returned even though
                        // versionInfo has been filled; versionInfo.Version is set only on the
                        // paths that return a URL.
                        tempAttr = versionNode.Attributes["updateType"];
                        if (tempAttr != null) {
                            // For a webPage update, the text of preferences/webPage is returned as
                            // the URL. If that text is missing or empty, the code falls through to
                            // the installationUrl path below.
                            if (CompareOBDELIXStrings(tempAttr.Value, "webPage")) {
                                string url = string.Empty;
                                System.Xml.XmlNode preferencesNode = versionNode["preferences"];
                                if (preferencesNode != null && preferencesNode.HasChildNodes) {
                                    System.Xml.XmlNode webPageNode = preferencesNode["webPage"];
                                    if (webPageNode != null && webPageNode.HasChildNodes) {
                                        url = webPageNode.FirstChild.Value;
                                        if (!string.IsNullOrEmpty(url)) {
                                            tempAttr = versionNode.Attributes["name"];
                                            if (tempAttr != null) {
                                                versionInfo.Version = tempAttr.Value;
                                            }
                                            return url;
                                        }
                                    }
                                }
                            }
                            tempAttr = versionNode.Attributes["installationUrl"];
                            if (tempAttr != null) {
                                string url = tempAttr.Value;
                                if (ParseTargetLocation(ref url, null) == PublishType.WebSite) {
                                    url = PathUtil.CombineUrl(url, language);
                                    tempAttr = versionNode.Attributes["name"];
                                    if (tempAttr != null) {
                                        url = PathUtil.CombineUrl(url, tempAttr.Value);
                                        tempAttr = versionNode.Attributes["updateType"];
                                        if (tempAttr != null) {
                                            versionInfo.Version = versionNode.Attributes["name"].Value;
                                            url = PathUtil.CombineUrl(url, string.Format("{0}.exe", addinName));
                                            return url;
                                        }
                                    }
                                }
                                else {
                                    url = System.IO.Path.Combine(url, language);
                                    tempAttr = versionNode.Attributes["name"];
                                    if (tempAttr != null) {
                                        url = System.IO.Path.Combine(url, tempAttr.Value);
                                        tempAttr = versionNode.Attributes["updateType"];
                                        if (tempAttr != null) {
                                            versionInfo.Version = versionNode.Attributes["name"].Value;
                                            url = System.IO.Path.Combine(url, string.Format("{0}.exe", addinName));
                                            return url;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the first product with the given language and, inside it, the version whose name
        /// equals currentVersion. It builds the base folder installationUrl/language/name and
        /// collects the files marked as updaters. It returns null when no product, version,
        /// installationUrl or updater file is found.
        /// </summary>
        private static string[] GetUpdaterFilesLocation(string versionInfoPath, string currentVersion, string language, out string[] updaterHashes) {
            updaterHashes = null;

            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            System.Xml.XmlTextReader xmlTextReader = null;
            try {
                xmlTextReader = new System.Xml.XmlTextReader(versionInfoPath);
                xmlTextReader.XmlResolver = null;
                xmlDocument.Load(xmlTextReader);
            }
            finally {
                if (xmlTextReader != null) {
                    xmlTextReader.Close();
                }
            }
                
            System.Xml.XmlElement root = xmlDocument.DocumentElement;
            if (root != null) {
                System.Xml.XmlAttribute tempAttr;
                System.Xml.XmlNode versionNode = null;

                tempAttr = root.Attributes["name"];
                string addinName = tempAttr.Value;

                if (root.HasChildNodes) {
                    System.Xml.XmlNode node;
                    System.Xml.XmlNodeList nodes = root.ChildNodes;
                    for (int i = 0; i < nodes.Count; i++) {
                        node = nodes[i];
                        if (node.NodeType == System.Xml.XmlNodeType.Element && CompareOBDELIXStrings(node.Name, "product")) {
                            // Found such, a product that its language tag contains the needed language
                            tempAttr = node.Attributes["language"];
                            if (tempAttr != null && CompareOBDELIXStrings(tempAttr.Value, language)) {
                                System.Xml.XmlNode productNode;
                                System.Xml.XmlAttribute tempAttribute;

                                System.Xml.XmlNodeList productNodes = node.ChildNodes;
                                for (int j = 0; j < productNodes.Count; j++) {
                                    productNode = productNodes[j];
                                    if (CompareOBDELIXStrings(productNode.Name, "version")) {
                                        tempAttribute = productNode.Attributes["name"];
                                        if (tempAttribute != null && CompareVersions(tempAttribute.Value, currentVersion) == 0) {
                                            versionNode = productNode;
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
   
                    if (versionNode != null) {
                        string installationLocation = string.Empty;
                        // publishType stays Unknown and installationLocation stays empty when
                        // installationUrl is absent, and the empty-location test below then
                        // returns null.
                        var publishType = PublishType.Unknown;

                        tempAttr = versionNode.Attributes["installationUrl"];
                        if (tempAttr != null) {
                            installationLocation = tempAttr.Value;
                            publishType = ParseTargetLocation(ref installationLocation, null);
                            
                            // Unlike GetLatestUpdateVersion, a missing name attribute does not
                            // abort here; the base folder then ends at the language segment.
                            if (publishType == PublishType.WebSite) {
                                installationLocation = PathUtil.CombineUrl(installationLocation, language);
                                tempAttr = versionNode.Attributes["name"];
                                if (tempAttr != null) {
                                    installationLocation = PathUtil.CombineUrl(installationLocation, tempAttr.Value);
                                }
                            }
                            else {
                                installationLocation = System.IO.Path.Combine(installationLocation, language);
                                tempAttr = versionNode.Attributes["name"];
                                if (tempAttr != null) {
                                    installationLocation = System.IO.Path.Combine(installationLocation, tempAttr.Value);
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(installationLocation)) {
                            // Files:
                            System.Xml.XmlNode filesNode = versionNode["files"];
                            if (filesNode != null && filesNode.HasChildNodes) {
                                string fileName, fileLocation;
                                System.Collections.Generic.List<string> fileLocations = new System.Collections.Generic.List<string>(), fileHashes = new System.Collections.Generic.List<string>();
                                System.Xml.XmlNodeList fileNodes = filesNode.ChildNodes; // File Nodes
                                foreach (System.Xml.XmlNode fileNode in fileNodes) {
                                    tempAttr = fileNode.Attributes["updater"];
                                    // The check is an exact, case-sensitive match on "true", so
                                    // "True" or "1" does not mark an updater file. The file name
                                    // is the InnerText of the element's first child, joined to the
                                    // base folder with the separator that fits the publish type.
                                    if (tempAttr != null && tempAttr.Value == "true" && fileNode.FirstChild != null) {
                                        // Retrieve file url
                                        fileName = fileNode.FirstChild.InnerText;
                                        if(publishType == PublishType.WebSite) {
                                            fileLocation = PathUtil.CombineUrl(installationLocation, fileName);
                                        }
                                        else {
                                            fileLocation = System.IO.Path.Combine(installationLocation, fileName);
                                        }
                                        // We have updater file:
                                        fileLocations.Add(fileLocation);
                                        // A hash is added only when the file has one, so the hash
                                        // and location arrays match index by index only when every
                                        // updater file carries a hash.
                                        tempAttr = fileNode.Attributes["hash"];
                                        if(tempAttr != null) {
                                            fileHashes.Add(tempAttr.Value);
                                        }
                                    }
                                }
                                if(fileLocations.Count > 0) {
                                    if (fileHashes.Count > 0)
                                        updaterHashes = fileHashes.ToArray();
                                    return fileLocations.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans every version child of parent and returns the newest one above latestVersion, or
        /// null. A version is skipped when it lacks a name or has enabled="false", or when its
        /// edition is missing or not listed while supportedEditions is non-empty. Because
        /// latestVersion moves up with each pick, the maximum wins regardless of order. For
        /// example, starting at 1.0.0 with 1.1.0, 1.3.0 and 1.2.0 returns 1.3.0.
        /// </summary>
        private static System.Xml.XmlNode GetVersionNode(System.Xml.XmlNode parent, string productLanguage, System.Collections.Generic.List<string> supportedEditions, bool multiLanguageEnabled, ref string latestVersion) {
            System.Xml.XmlNode node;
            System.Xml.XmlAttribute tempAttribute;
            System.Xml.XmlNode versionNode = null;
            if (parent != null && parent.HasChildNodes) {
                string version;
                System.Xml.XmlNodeList nodes = parent.ChildNodes;
                for (int i = 0; i < nodes.Count; i++) {
                    node = nodes[i];
                    if (CompareOBDELIXStrings(node.Name, "version")) {
                        tempAttribute = node.Attributes["name"];
                        if (tempAttribute != null) {
                            version = tempAttribute.Value;
                            tempAttribute = node.Attributes["enabled"];
                            if (tempAttribute == null || tempAttribute.Value != "false") {
                                if (supportedEditions != null && supportedEditions.Count > 0) {
                                    tempAttribute = node.Attributes["edition"];
                                    if (tempAttribute == null || string.IsNullOrEmpty(tempAttribute.Value) || !supportedEditions.Contains(tempAttribute.Value)) {
                                        continue;
                                    }
                                }
                                if (CompareVersions(version, latestVersion) > 0) {
                                    // In multi-language mode a version needs a languages
                                    // attribute. Product language "0" accepts any listed
                                    // languages; otherwise one comma-separated item must match.
                                    // Items are not trimmed, so "1033, 1031" yields " 1031".
                                    if (multiLanguageEnabled) {
                                        tempAttribute = node.Attributes["languages"];
                                        if (tempAttribute != null) {
                                            bool allowToUse = false;
                                            string[] allowedLanguages = tempAttribute.Value.Split(',');
                                            if (productLanguage == "0") {
                                                allowToUse = true;
                                            }
                                            else {
                                                foreach(string allowedLanguage in allowedLanguages) {
                                                    if (CompareOBDELIXStrings(allowedLanguage, productLanguage)) {
                                                        allowToUse = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (allowToUse) {
                                                versionNode = node;
                                                latestVersion = version;
                                            }
                                        }
                                    }
                                    else {
                                        versionNode = node;
                                        latestVersion = version;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return versionNode;
        }

        /// <summary>
        /// Starts the executable directly without the shell and blocks the calling thread until it
        /// exits. Start failures reach the caller, and the exit code is not read.
        /// </summary>
        private static void RunUpdateProcess(string fullPath) {
            System.Diagnostics.Process app = new System.Diagnostics.Process();
            app.StartInfo.FileName = fullPath;
            app.StartInfo.UseShellExecute = false;
            app.Start();
            app.WaitForExit();
        }

        private static string GetDownloaderFileName(string setupEXEPath) {
            return string.Empty;
        }

        /// <summary>
        /// Reads the directory's explicit and inherited access rules as SIDs and considers only
        /// those for the current user's SID or one of its groups. A rule counts only if it contains
        /// every bit of the composite Write right, so a rule granting WriteData alone does not
        /// count. The result is true only when some matching rule allows Write and none denies it.
        /// </summary>
        public static bool HasWritePermissionOnDir(string path, bool throwOnError) {
            bool hasWrite  = false;
            bool hasDeny = false;
            try {
                System.Security.AccessControl.DirectorySecurity dSecurity = System.IO.Directory.GetAccessControl(path);
                if (dSecurity == null) return false;
                System.Security.AccessControl.AuthorizationRuleCollection rules = dSecurity.GetAccessRules(true, true, typeof(System.Security.Principal.SecurityIdentifier));
                if (rules == null) return false;

                System.Security.Principal.WindowsIdentity currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                foreach (System.Security.AccessControl.FileSystemAccessRule rule in rules) {
                    if (!rule.IdentityReference.Equals(currentIdentity.User) && (currentIdentity.Groups == null || !currentIdentity.Groups.Contains(rule.IdentityReference))) continue;
                    if ((rule.FileSystemRights & System.Security.AccessControl.FileSystemRights.Write) == System.Security.AccessControl.FileSystemRights.Write) {
                        if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Allow) hasWrite = true;
                        else if (rule.AccessControlType == System.Security.AccessControl.AccessControlType.Deny) hasDeny = true;
                    }
                }
                return hasWrite && !hasDeny;
            }
            catch (System.IO.DirectoryNotFoundException dnfEx) {
                // With throwOnError, a missing directory is rethrown with the path in its message
                // and the original as inner exception. Without it, the method falls through and
                // returns false.
                if (throwOnError) throw new System.IO.DirectoryNotFoundException("The '" + path + "' directory is not found.", dnfEx);
            }
            catch (System.Exception) {
                // Any other failure, such as access denied while reading the ACL, is rethrown
                // unchanged when throwOnError is set and otherwise gives false.
                if (throwOnError) throw;
            }
            return false;
        }
    } 
#pragma warning restore
} 
