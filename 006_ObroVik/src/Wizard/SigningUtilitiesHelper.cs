/*
 * Runs in the signing AppDomain and signs a file with an X.509 certificate. SignFile first looks
 * for a Visual Studio installation's MSBuild tasks assembly and loads it with its companions. It
 * then loads the certificate, either from a file or by thumbprint from the current user's stores.
 * Signing goes through SecurityUtilities.SignFile, called by reflection from the discovered
 * assembly when that load succeeded, otherwise from the statically referenced assembly. A resolve
 * handler registered in the constructor lets dependencies of the loaded assemblies be found next
 * to the tasks assembly.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using Microsoft.VisualStudio.Setup.Configuration;
using System.Globalization;
using System.Collections;
using Microsoft.Win32;
using Microsoft.Build.Utilities;

namespace ObroVik.Wizard
{
    #region SigningUtilitiesHelper
    internal class SigningUtilitiesHelper : MarshalByRefObject
    {         
        #region Fields (6) 
        /// <summary>
        /// True only when a tasks assembly path was found and all three assemblies loaded; it
        /// selects the reflection path in SignFile.
        /// </summary>
        private bool UseMSBuild;
        private string MSBuildTasksAssemblyPath;
        private Assembly MSBuildTasksAssembly = null;
        private Assembly MSBuildFrameworkAssembly = null;
        private Assembly MSBuildUtilitiesAssembly = null;
        X509Certificate2 certificate = null;
        #endregion Fields 
        #region Constructors (1) 

        public SigningUtilitiesHelper()
        {
            // Registered on the domain the helper is created in, so it serves only the signing
            // AppDomain.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }


        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return ResolveAssembly(args.Name);
        }
        Assembly ResolveAssembly(string assemblyName)
        {
        
            Assembly asm = null;
            try
            {
                // Example: "Microsoft.Build.Framework, Version=..., Culture=neutral" reduces to
                // "Microsoft.Build.Framework", and the lookup tries
                // "Microsoft.Build.Framework.dll" in the tasks assembly's folder.
                string simpleName = new AssemblyName(assemblyName).Name;
                string msbuildPath = Path.Combine(Path.GetDirectoryName(MSBuildTasksAssemblyPath), simpleName + ".dll");
                asm = Assembly.LoadFrom(msbuildPath);
                
            }
            catch (Exception) { }
            // Returns null on any failure. This includes the case before LoadAssemblies has set
            // the path, where Path.Combine receives null and throws.
            return asm;
        }

        private void LoadAssemblies()
        {
            // An empty result means no installation had the tasks assembly, so the statically
            // linked SecurityUtilities is used.
            MSBuildTasksAssemblyPath = GetMSBuildTasksAssemblyPath();
            UseMSBuild = !string.IsNullOrEmpty(MSBuildTasksAssemblyPath);
            
            if (UseMSBuild)
            {
                try
                {
                    // The utilities and framework assemblies are loaded from the same folder
                    // before the tasks assembly.
                    MSBuildUtilitiesAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(MSBuildTasksAssemblyPath),
                                                             "Microsoft.Build.Utilities.Core.dll"));

                    MSBuildFrameworkAssembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(MSBuildTasksAssemblyPath),
                                                                 "Microsoft.Build.Framework.dll"));

                    MSBuildTasksAssembly = Assembly.LoadFrom(MSBuildTasksAssemblyPath); 
                }
                catch
                {
                    // A failure on any of the three loads disables the reflection path.
                    UseMSBuild = false;
                }
            }
        }
        #endregion Constructors 

        #region Delegates and Events (0) 
        #endregion Delegates and Events 
        #region Methods (5) 

        // Private Methods (4) 
        private static string GetMSBuildTasksAssemblyPath()
        {
            SortedList<float, string> builds;

            if (CheckInstalledVSVersion(out builds))
            {
                // SortedList keeps keys ascending, so walking from the end tries the newest
                // version first. With 16.11 and 17.4 installed, 17.4 is checked first.
                for (int i = builds.Count - 1; i >= 0; i--)
                {
                    // Installation paths are stored without a trailing separator, so this relative
                    // path joins cleanly.
                    string envDirFilePath = Path.Combine(builds.Values[i], @"MSBuild\Current\Bin\Microsoft.Build.Tasks.Core.dll");
                    if (File.Exists(envDirFilePath))
                    {
                        return envDirFilePath;
                    }
                }
            }
            return string.Empty;
        }
        private static bool CheckInstalledVSVersion(out SortedList<float, string> builds)
        {
            builds = null;
            try
            {
                // GetVSInstallDir catches its own errors and returns a list, so the result is true
                // only when at least one installation was recorded.
                builds = GetVSInstallDir();
                if (builds.Count > 0) return true;
            }
            catch { }
            return false;
        }
        #region GetMSBuildTasksAssemblyPath


        private static SortedList<float, string> GetVSInstallDir()
        {
         
            SortedList<float, string> versions = new SortedList<float, string>();

            try
            {
                // Creates the COM object registered under this CLSID and casts it to
                // SetupConfiguration in order to enumerate installed instances.
                object setupConfigurationObj = Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D")));
                var setupConfiguration = (SetupConfiguration)setupConfigurationObj;
                var enumSetupInstances = setupConfiguration.EnumInstances();
                enumSetupInstances.Reset();

                ISetupInstance[] vsInstances = new ISetupInstance[1];
                int retVal = 1;
                // Next reports the number fetched in retVal; the loop ends once a call fetches
                // anything other than one instance.
                while (retVal == 1)
                {
                    enumSetupInstances.Next(1, vsInstances, out retVal);
                    if (vsInstances.Length > 0 && vsInstances[0] != null)
                    {
                        var instanceDetail = vsInstances[0];
                        var installationPath = instanceDetail.GetInstallationPath();
                        var instanceVersion = instanceDetail.GetInstallationVersion();

                        string resultVersion;

                        // Only major.minor becomes the key. For example, "17.4.33205.214" gives
                        // "17.4", which parses invariantly to 17.4f.
                        string[] splitVersion = instanceVersion.Split('.');

                        float wk;

                        if (splitVersion.Length > 1)
                        {
                            resultVersion = splitVersion[0] + "." + splitVersion[1];

                            // When two installations share a key, the first one enumerated is
                            // kept.
                            if (float.TryParse(resultVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out wk) &&
                                !versions.ContainsKey(wk))
                                if (installationPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                                    versions.Add(wk, installationPath.TrimEnd(Path.DirectorySeparatorChar));
                                else versions.Add(wk, installationPath);

                        }

                        // Each instance is released and its slot cleared, so a final Next that
                        // fetches nothing leaves null and is skipped.
                        Marshal.ReleaseComObject(vsInstances[0]);
                        vsInstances[0] = null;
                    }

                }
            }
            catch (Exception)
            {
            }
            return versions;
        }
       
        #endregion GetMSBuildTasksAssemblyPath

        private void LoadCertificate(string certPath, string certHash, string certPassword)
        {            
            // load the certificate
            if (certPath != null)
            {
                if (File.Exists(certPath))
                {
                    // Loads the certificate file with the supplied password; a missing file is
                    // reported below as InvalidPath.
                    certificate = new X509Certificate2(certPath, certPassword);
                }
                else
                {
                    OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.InvalidPath, certPath);
                }
            }

            // find the certificate in the store
            if (certificate == null && certHash != null)
            {
                // Normalizes the thumbprint, so "AB CD 12" becomes "abcd12", to match the
                // lowercased GetCertHashString output.
                certHash = certHash.ToLower();
                certHash = certHash.Replace(" ", "");
                X509Store store = null;

                try
                {
                    // The personal store is searched first; OpenExistingOnly keeps the open call
                    // from creating the store.
                    store = new X509Store("My", StoreLocation.CurrentUser);
                    store.Open(OpenFlags.OpenExistingOnly);

                    foreach (X509Certificate2 candidateCert in store.Certificates)
                    {
                        if (candidateCert.GetCertHashString().ToLower() == certHash)
                        {
                            certificate = candidateCert;
                            break;
                        }
                    }
                }
                finally
                {
                    if (store != null)
                    {
                        store.Close();
                        store = null;
                    }
                }

                if (certificate == null)
                {
                    try
                    {
                        // The Root store is tried only when the personal store had no match.
                        store = new X509Store("Root", StoreLocation.CurrentUser);
                        store.Open(OpenFlags.OpenExistingOnly);

                        foreach (X509Certificate2 candidateCert in store.Certificates)
                        {
                            if (candidateCert.GetCertHashString().ToLower() == certHash)
                            {
                                certificate = candidateCert;
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (store != null)
                        {
                            store.Close();
                        }
                    }
                }
            }

            if (certificate == null)
            {
                // Reached when neither source yielded a certificate; the message names the path
                // when one was given, otherwise the hash.
                OBDELIXClickOnceGenerator.ThrowErrorMessage(ErrorMessages.UnableToOpenCertificate, string.IsNullOrEmpty(certPath) ?  certHash : certPath);
            }
        }

        public void SignFile(string certPath, string certHash, string password, Uri timestampUrl, string path)
        {
            LoadAssemblies();
            LoadCertificate(certPath, certHash, password);

            // LoadAssemblies must run first to set UseMSBuild. The reflection path calls the
            // static SignFile(X509Certificate2, Uri, string) from the discovered tasks assembly,
            // and exceptions it raises arrive wrapped in TargetInvocationException.
            if (UseMSBuild) { 
                Type securityUtilitiesType = MSBuildTasksAssembly.GetType("Microsoft.Build.Tasks.Deployment.ManifestUtilities.SecurityUtilities", true);
                MethodInfo signFile = securityUtilitiesType.GetMethod("SignFile", new Type[] { typeof(X509Certificate2), typeof(Uri), typeof(string) });

               signFile.Invoke(null, new object[] { certificate, timestampUrl, path });
            }
            else
                SecurityUtilities.SignFile(certificate, timestampUrl, path);
        }

        #endregion Methods 

    }
    #endregion SigningUtilitiesHelper
}
