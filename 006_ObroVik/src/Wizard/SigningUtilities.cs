/*
 * Signs a file inside a separate, temporary AppDomain so that assemblies loaded during signing are
 * discarded afterwards. SignFile creates the domain and builds a SigningUtilitiesHelper there
 * through a cross-domain proxy. It forwards the certificate arguments to the helper and, in a
 * finally block, detaches its resolve handler and unloads the domain.
 */
using System;
using System.Security;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Build.Tasks.Deployment.ManifestUtilities;
using Microsoft.VisualStudio.Setup.Configuration;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace ObroVik.Wizard
{
    #region SigningUtilities
    internal class SigningUtilities
    {
        #region Fields (0)

        #endregion Fields

        #region Properties (0)

        #endregion Properties

        #region Constructors (0)

        #endregion Constructors

        #region Delegates and Events (0)

        #endregion Delegates and Events

        #region Methods (2)

        // Public Methods (2) 

        public static void SignFile(string certPath, string certHash, string certPassword, Uri timestampUrl, string path)
        {
            Evidence sandboxEvidence = null;
            AppDomain signAddinDomain = null;
            AppDomain currentDomain = null;

            // The GUID suffix gives each call's domain a unique name.
            string name = "OBDELIXSigningUtilities: " + Guid.NewGuid().ToString();
            try
            {
                currentDomain = AppDomain.CurrentDomain;
                // While signing runs, every failed assembly lookup in this domain is answered with
                // the helper's own assembly; this covers loading the helper type when the proxy is
                // unwrapped.
                currentDomain.AssemblyResolve += AssemblyResolveEventHandler;

                signAddinDomain = AppDomain.CreateDomain(name, sandboxEvidence);
                if (signAddinDomain == null)
                {
                    throw new ApplicationException("Unable to create a new AppDomain.");
                }

                // The helper derives from MarshalByRefObject, so the returned object is a proxy
                // and SignFile executes inside signAddinDomain.
                SigningUtilitiesHelper sic = signAddinDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(SigningUtilitiesHelper)).Location, typeof(SigningUtilitiesHelper).FullName) as SigningUtilitiesHelper;
                sic.SignFile(certPath, certHash, certPassword, timestampUrl, path);
            }
            finally
            {
                if (currentDomain != null)
                    currentDomain.AssemblyResolve -= AssemblyResolveEventHandler;
                // Unloading the domain also unloads everything the helper loaded there, including
                // the MSBuild assemblies.
                if (signAddinDomain != null)
                    AppDomain.Unload(signAddinDomain);
            }
        }

        public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Ignores the requested name and always returns the helper's assembly, whatever was
            // asked for.
            return typeof(SigningUtilitiesHelper).Assembly;
        }

        #endregion Methods
    }
    #endregion SigningUtilities
}
