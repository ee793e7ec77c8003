/*
 * Exports an assembly to a COM type library file under Common Program Files. It acts as the
 * converter's notification sink, so every referenced assembly is exported by the same method.
 * ExportAssembly clears TLBName on entry and sets it only after a successful save. All exceptions
 * are swallowed, so failure shows up only as a null result or a missing name. The class derives
 * from MarshalByRefObject and can therefore be used across AppDomains.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;

namespace PelteLor
{
    internal class TypelibExporter : MarshalByRefObject, ITypeLibExporterNotifySink, ITypeLibExporterNameProvider
    {
        private string tlbName;

        #region ITypeLibExporterNotifySink Members

        void ITypeLibExporterNotifySink.ReportEvent(ExporterEventKind EventKind, int EventCode, string EventMsg)
        {
        }

        public string TLBName
        {
            get
            {
                return tlbName;
            }
        }

        /// <summary>
        /// Nested exports reset the shared tlbName, so it holds a referenced assembly's path until
        /// the outer save succeeds.
        /// </summary>
        object ITypeLibExporterNotifySink.ResolveRef(Assembly asm)
        {
            // Export assemblies referenced by primary one
            return ExportAssembly(asm);
        }

        public System.Runtime.InteropServices.ComTypes.ITypeLib ExportAssembly(Assembly asm)
        {
            System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = null;
            tlbName = string.Empty;
            if (asm != null)
            {
                try
                {
                    // Generate TLB
                    string folder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    if (Directory.Exists(Path.Combine(folder, "Pelnonia")))
                        Directory.Delete(Path.Combine(folder, "Pelnonia"), true);
                    folder = Path.Combine(folder, "ObroVik\\ObroVik for Microsoft Office and .NET\\" + asm.FullName);
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);
                    // The result is <CommonFiles>\ObroVik\ObroVik for Microsoft Office and
                    // .NET\<full name>\<simple name>.tlb, the same folder AssemblyUnregister
                    // deletes.
                    string tlb = Path.Combine(folder, asm.GetName().Name + ".tlb");
                    // Conversion builds the library in memory for the target file. SaveAllChanges
                    // then writes it, and only a successful save records the path.
                    typeLib = (System.Runtime.InteropServices.ComTypes.ITypeLib)((ITypeLibConverter)new TypeLibConverter()).ConvertAssemblyToTypeLib(asm, tlb, TypeLibExporterFlags.None, this);
                    try
                    {
                        ((UCOMICreateITypeLib)(typeLib)).SaveAllChanges();
                        tlbName = tlb;
                    }
                    catch
                    {
                    }
                }
                catch
                {
                }
            }
            return typeLib;
        }

        #endregion

        #region ITypeLibExporterNameProvider Members

        /// <summary>
        /// Returning an empty list supplies no name overrides to the converter.
        /// </summary>
        string[] ITypeLibExporterNameProvider.GetNames()
        {
            return new string[]{};
        }

        #endregion
    }
}
