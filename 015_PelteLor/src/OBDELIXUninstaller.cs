/*
 * Runs unregistration of an assembly file inside a temporary AppDomain, so the target is loaded
 * there and released when that domain is unloaded. Each entry point creates an
 * UnregistrationHelper in the new domain, passes it the version number first, then calls one
 * unregister method through the cross-domain proxy. The current domain's AssemblyResolve handler
 * is attached only for that span; it is removed in finally, together with unloading the domain. If
 * the file does not exist, nothing is done.
 */
using System;
using System.Reflection;
using System.IO;
using System.Security.Policy;

namespace PelteLor
{
	internal class OBDELIXUninstaller
	{
		public static void WizardUninstall(string assemblyfile, int vsVersion)
		{
            Evidence evidence = null;
            AppDomain ad = null;
            AppDomain saveAppDomain = null;

            // A fresh GUID keeps each domain name unique.
            string fn = "OBDELIXUninstaller" + ": " + System.Guid.NewGuid().ToString();
            Path.GetFullPath(assemblyfile);

            if (File.Exists(assemblyfile))
            {
                try
                {
                    saveAppDomain = AppDomain.CurrentDomain;
                    // While attached, this handler answers any assembly the current domain fails
                    // to resolve with the assembly that contains UnregistrationHelper.
                    saveAppDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

                    ad = AppDomain.CreateDomain(fn, evidence);
                    if (ad == null)
                    {
                        throw new ApplicationException("Unable to create a new AppDomain.");
                    }

                    // The helper is created in the new domain from its own assembly's file.
                    // Because it derives from MarshalByRefObject, the caller holds a proxy, and
                    // the calls below run in that domain.
                    UnregistrationHelper uninstaller = ad.CreateInstanceFromAndUnwrap(
                        Assembly.GetAssembly(typeof(UnregistrationHelper)).Location,
                        typeof(UnregistrationHelper).FullName) as UnregistrationHelper;

                    // This call must come before the unregister call, because the helper's
                    // resolver passes this version along while the target is being loaded.
                    uninstaller.SetVSVersion(vsVersion);
                    uninstaller.WizardUnregister(assemblyfile);
                }
                finally
                {
                    if (saveAppDomain != null)
                        saveAppDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

                    if (ad != null)
                    {
                        // Unload AppDomain
                        AppDomain.Unload(ad);
                    }
                }
            }
		}

        /// <summary>
        /// Follows the same sequence as WizardUninstall but calls AssemblyUnregister, which also
        /// handles the type library, GAC and registry entries; regAsm decides whether COM
        /// unregistration runs.
        /// </summary>
        public static void AssemblyUninstall(string assemblyfile, bool regAsm, int vsVersion)
        {
            Evidence evidence = null;
            AppDomain ad = null;
            AppDomain saveAppDomain = null;

            string fn = "OBDELIXUninstaller" + ": " + System.Guid.NewGuid().ToString();
            Path.GetFullPath(assemblyfile);

            if (File.Exists(assemblyfile))
            {
                try
                {
                    saveAppDomain = AppDomain.CurrentDomain;
                    saveAppDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveEventHandler);

                    ad = AppDomain.CreateDomain(fn, evidence);
                    if (ad == null)
                    {
                        throw new ApplicationException("Unable to create a new AppDomain.");
                    }

                    UnregistrationHelper uninstaller = ad.CreateInstanceFromAndUnwrap(
                        Assembly.GetAssembly(typeof(UnregistrationHelper)).Location,
                        typeof(UnregistrationHelper).FullName) as UnregistrationHelper;

                    uninstaller.SetVSVersion(vsVersion);
                    uninstaller.AssemblyUnregister(assemblyfile, regAsm);
                }
                finally
                {
                    if (saveAppDomain != null)
                        saveAppDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

                    if (ad != null)
                    {
                        // Unload AppDomain
                        AppDomain.Unload(ad);
                    }
                }
            }
        }

        public static Assembly AssemblyResolveEventHandler(Object sender, ResolveEventArgs args)
        {
            return typeof(UnregistrationHelper).Assembly;
        }
	}
}
