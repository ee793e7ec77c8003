/*
 * Undoes the registration of an assembly from inside the uninstall AppDomain: its COM
 * registration, type library and exported .tlb folder, GAC install reference and product registry
 * key. AssemblyUnregister performs the full sequence, while WizardUnregister performs only the COM
 * part. The constructor hooks AssemblyResolve so that names the domain cannot resolve are passed
 * to InstallWorkflow.ResolveAssembly with the stored version number. Most cleanup steps have their
 * own empty catch, so a failing step skips only the rest of its own block.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using ObroVik.Projects.Common;

namespace PelteLor
{
    // This Assembly is used for unregistration (RegAsm.exe)
    internal class UnregistrationHelper : MarshalByRefObject
    {
        private int vsVersion;

        // Interop
        [System.Runtime.InteropServices.DllImport("oleaut32.dll", PreserveSig = false, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern void UnRegisterTypeLib(ref Guid g, ushort wVerMajor, ushort wVerMinor, int LCID, System.Runtime.InteropServices.ComTypes.SYSKIND syskind);

        public UnregistrationHelper()
        {
            // The resolver is hooked in whatever domain constructs this object, which is the
            // separate uninstall domain when created by OBDELIXUninstaller. Until SetVSVersion is
            // called, vsVersion is 0 when it is passed to ResolveAssembly.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        public void SetVSVersion(int vsVersion)
        {
            this.vsVersion = vsVersion;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return InstallWorkflow.ResolveAssembly(args.Name, vsVersion);
        }

        /// <summary>
        /// Shows the message with Yes and No buttons. Yes returns so work can go on; No throws an
        /// Exception carrying the message.
        /// </summary>
        private void DoErrorQuestion(string message, string source)
        {
            if (MessageBox.Show(message + " Click 'Yes' to continue.", source, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No)
            {
                throw new Exception(message);
            }
        }

        public void WizardUnregister(string fileName)
        {
            Assembly asm = Assembly.LoadFrom(fileName);
            RegistrationServices regAsm = new RegistrationServices();
            regAsm.UnregisterAssembly(asm);
        }

        public void AssemblyUnregister(string fileName, bool regAsm)
        {
            int refCount = 0;
            Assembly asm = Assembly.LoadFrom(fileName);
            try
            {
                // Builds a display name with processorArchitecture appended, such as MSIL for an
                // architecture-neutral assembly. If counting throws, refCount stays 0.
                refCount = GACInstall.GetReferenceCount(asm.FullName + ", processorArchitecture=" + asm.GetName().ProcessorArchitecture.ToString());
            }
            catch
            {
            }

            // For refCount 0 or 1, refCount - 1 is at most 0, so COM registration is removed. For
            // 2 it is 1, so registration is kept and only the reference is dropped below.
            if (refCount - 1 <= 0)
            {
                if (regAsm)
                {
                    Guid g = Marshal.GetTypeLibGuidForAssembly(asm);

                    // Unregister type library
                    try
                    {
                        // The type library is unregistered under the assembly's major and minor
                        // version, locale 0, and the 32-bit Windows kind.
                        UnRegisterTypeLib(ref g, (ushort)asm.GetName().Version.Major, (ushort)asm.GetName().Version.Minor, 0,
                            System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);
                    }
                    catch
                    {
                    }

                    // Delete tlb files
                    try
                    {
                        // Deletes the per-assembly folder, then each parent only if it is empty,
                        // innermost first. A missing parent makes GetFiles throw, which ends this
                        // block.
                        string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                        string tlbFolder = Path.Combine(folder, "ObroVik\\ObroVik for Microsoft Office and .NET\\" + asm.FullName);
                        if (Directory.Exists(tlbFolder))
                            Directory.Delete(tlbFolder, true);
                        tlbFolder = Path.Combine(folder, "ObroVik\\ObroVik for Microsoft Office and .NET");
                        if ((Directory.GetFiles(tlbFolder).Length == 0) && (Directory.GetDirectories(tlbFolder).Length == 0))
                            Directory.Delete(tlbFolder);
                        tlbFolder = Path.Combine(folder, "ObroVik");
                        if ((Directory.GetFiles(tlbFolder).Length == 0) && (Directory.GetDirectories(tlbFolder).Length == 0))
                            Directory.Delete(tlbFolder);
                    }
                    catch
                    {
                    }

                    RegistrationServices regServices = new RegistrationServices();
                    regServices.UnregisterAssembly(asm);
                }
            }

            // Remove assembly from the Global Assembly Cache (GAC)
            if (refCount > 0)
            {
                // Runs whenever at least one reference was counted, and removes the reference
                // recorded under fileName.
                GACInstall.RemoveAssemblyFromCache(asm.FullName + ", processorArchitecture=" + asm.GetName().ProcessorArchitecture.ToString(), fileName);
            }

            // Remove the reg strings
            try
            {
                // After this assembly's subkey is deleted, the product key is reopened read-only
                // and removed only when it has no subkeys left.
                bool delete = false;
                using (OBDELIXRegistry k = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\", true))
                {
                    if (k.CurrentKey != null)
                    {
                        // DeleteSubKey without a second argument throws when the subkey is
                        // missing; the outer catch then skips the rest of the registry cleanup.
                        k.CurrentKey.DeleteSubKey(asm.FullName);
                    }
                }
                using (OBDELIXRegistry k = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\ObroVik 9 for Microsoft Office and .NET\\", false))
                {
                    if ((k.CurrentKey != null) && (k.CurrentKey.GetSubKeyNames().Length == 0))
                        delete = true;
                }
                if (delete)
                {
                    try
                    {
                        using (OBDELIXRegistry k = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\ObroVik\\InstalledProducts\\", true))
                        {
                            if (k.CurrentKey != null)
                                k.CurrentKey.DeleteSubKey("ObroVik 9 for Microsoft Office and .NET", false);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }
    }
}
