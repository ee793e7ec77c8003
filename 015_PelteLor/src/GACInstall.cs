/*
 * Wraps the native Fusion assembly-cache API to install an assembly into the Global Assembly
 * Cache, remove it, count its install references and check whether it is present. Each method
 * creates its own IAssemblyCache through CreateAssemblyCache and releases it before returning, so
 * no cache object is shared between calls. Add and remove build the same file-path install
 * reference from productPath, so a removal names the reference an install recorded.
 * GetReferenceCount counts such references. The add and remove methods return the raw HRESULT,
 * where 0 means success.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PelteLor
{
    internal class GACInstall
    {
        /// <summary>
        /// Each import returns an HRESULT; callers treat it as success only when it is 0, and only
        /// then use the out interface.
        /// </summary>
        [DllImport("Fusion.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 CreateAssemblyCache([MarshalAs(UnmanagedType.Interface)] out IAssemblyCache ppAsmCache, uint dwReserved);

        [DllImport("Fusion.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 CreateAssemblyNameObject([MarshalAs(UnmanagedType.Interface)]out IAssemblyName ppAssemblyNameObj, [MarshalAs(UnmanagedType.LPWStr)] string szAssemblyName, uint dwFlags, IntPtr pvReserved);

        [DllImport("Fusion.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 CreateInstallReferenceEnum([MarshalAs(UnmanagedType.Interface)] out IInstallReferenceEnum ppRefEnum, [MarshalAs(UnmanagedType.Interface)] IAssemblyName pName, uint dwFlags, IntPtr pvReserved);

        private const uint QUERYASMINFO_FLAG_GETSIZE = 2;

        /// <summary>
        /// Install-reference scheme identifiers. Only FUSION_REFCOUNT_FILEPATH_GUID is used below,
        /// and it makes the reference's szIdentifier a file path.
        /// </summary>
        private static readonly Guid FUSION_REFCOUNT_UNINSTALL_SUBKEY_GUID = new Guid("8cedc215-ac4b-488b-93c0-a50a49cb2fb8");
        private static readonly Guid FUSION_REFCOUNT_FILEPATH_GUID         = new Guid("b02f9d65-fb77-4f7a-afa5-b391309f11c9");
        private static readonly Guid FUSION_REFCOUNT_OPAQUE_STRING_GUID    = new Guid("2ec93463-b0c3-45e1-8364-327e96aea856");
        private static readonly Guid FUSION_REFCOUNT_MSI_GUID               = new Guid("25df0fc1-7f97-4070-add7-4b13bbfd7cb8");

        /// <summary>
        /// If CreateAssemblyCache fails, its HRESULT is returned and nothing is installed.
        /// Otherwise the InstallAssembly result is returned, with assembly passed as the path of
        /// the file to install.
        /// </summary>
        internal static int AddAssemblyToCache(string assembly, string productPath)
        {
            IAssemblyCache cache = null;

            int hr = CreateAssemblyCache(out cache, 0);
            if (hr == 0)
            {
                FUSION_INSTALL_REFERENCE refData;
                refData = new FUSION_INSTALL_REFERENCE();
                                
                refData.cbSize = (uint)Marshal.SizeOf(refData);
                refData.dwFlags = 0;
                refData.guidScheme = FUSION_REFCOUNT_FILEPATH_GUID;
                refData.szIdentifier = productPath;
                refData.szNonCannonicalData = "ObroVik for Microsoft Office and .NET";

                // The reference is copied into unmanaged memory because InstallAssembly takes a
                // pointer. StructureToPtr allocates the two strings separately, so
                // DestroyStructure must free them before FreeHGlobal releases the block itself.
                IntPtr pRefData = Marshal.AllocHGlobal((int)refData.cbSize);
                Marshal.StructureToPtr(refData, pRefData, false);
                // The reference passed here is what GetReferenceCount later enumerates and what
                // RemoveAssemblyFromCache repeats.
                hr = cache.InstallAssembly((uint)IASSEMBLYCACHE_INSTALL_FLAG.IASSEMBLYCACHE_INSTALL_FLAG_REFRESH, assembly, pRefData);
                Marshal.DestroyStructure(pRefData, typeof(FUSION_INSTALL_REFERENCE));
                Marshal.FreeHGlobal(pRefData);

                Marshal.ReleaseComObject(cache);
            }
            return hr;
        }

        /// <summary>
        /// Unlike the add path, assembly here is a display name, as AssemblyUnregister builds it,
        /// and productPath identifies the file-path reference to drop. The disposition written to
        /// disp is never examined; only the HRESULT is returned.
        /// </summary>
        internal static int RemoveAssemblyFromCache(string assembly, string productPath)
        {
            IAssemblyCache cache = null;

            uint disp;
            int hr = CreateAssemblyCache(out cache, 0);
            if (hr == 0)
            {
                FUSION_INSTALL_REFERENCE refData;
                refData = new FUSION_INSTALL_REFERENCE();
                                
                refData.cbSize = (uint)Marshal.SizeOf(refData);
                refData.dwFlags = 0;
                refData.guidScheme = FUSION_REFCOUNT_FILEPATH_GUID;
                refData.szIdentifier = productPath;
                refData.szNonCannonicalData = "ObroVik for Microsoft Office and .NET";

                IntPtr pRefData = Marshal.AllocHGlobal((int)refData.cbSize);
                Marshal.StructureToPtr(refData, pRefData, false);
                hr = cache.UninstallAssembly(0, assembly, pRefData, out disp);
                Marshal.DestroyStructure(pRefData, typeof(FUSION_INSTALL_REFERENCE));
                Marshal.FreeHGlobal(pRefData);

                Marshal.ReleaseComObject(cache);
            }
            return hr;
        }

        /// <summary>
        /// Counts install references by enumerating them. Each step runs only if the previous one
        /// returned 0, and every object created is released on the way out. Any failure before
        /// enumeration yields 0, so a missing assembly and a failed call look the same. For
        /// example, an assembly installed under two different product paths gives 2.
        /// </summary>
        internal static int GetReferenceCount(string assembly)
        {
            int refCount = 0;
            IAssemblyCache cache = null;
            IAssemblyName asmName = null;
            IInstallReferenceItem item = null;
            IInstallReferenceEnum refEnum = null;
            
            if (CreateAssemblyCache(out cache, 0) == 0) {
                // The string is parsed as a display name: a simple name followed by parts such as
                // Version, Culture, PublicKeyToken and processorArchitecture.
                if (CreateAssemblyNameObject(out asmName, assembly, (uint)CREATE_ASM_NAME_OBJ_FLAGS.CANOF_PARSE_DISPLAY_NAME, IntPtr.Zero) == 0) {
                    if (CreateInstallReferenceEnum(out refEnum, asmName, 0, IntPtr.Zero) == 0) {
                        // Enumeration stops at the first nonzero HRESULT, whether that marks the
                        // end of the list or an error.
                        while (refEnum.GetNextInstallReferenceItem(out item, 0, IntPtr.Zero) == 0) {
                            refCount++;
                            Marshal.ReleaseComObject(item);
                        }
                        Marshal.ReleaseComObject(refEnum);
                    }
                    Marshal.ReleaseComObject(asmName);
                }
                Marshal.ReleaseComObject(cache);
            }
            return refCount;
        }

        /// <summary>
        /// Returns true only when QueryAssemblyInfo on the given name returns 0; the ASSEMBLY_INFO
        /// contents are never read back.
        /// </summary>
        internal static bool IsInstalled(string assembly)
        {
            bool installed = false;

            IAssemblyCache cache = null;
            if (CreateAssemblyCache(out cache, 0) == 0) 
            {
                ASSEMBLY_INFO assemblyInfo;
                assemblyInfo = new ASSEMBLY_INFO();
                // The size field is set before marshalling. The path buffer stays null with cchBuf
                // 0, so only the block itself needs freeing afterwards.
                assemblyInfo.cbAssemblyInfo = (uint)Marshal.SizeOf(typeof(ASSEMBLY_INFO));
                IntPtr pAsmInfo = Marshal.AllocHGlobal((int)assemblyInfo.cbAssemblyInfo);
                Marshal.StructureToPtr(assemblyInfo, pAsmInfo, false);
                 
                if (cache.QueryAssemblyInfo(QUERYASMINFO_FLAG_GETSIZE, 
                    assembly, pAsmInfo) == 0)
                {
                    installed = true;
                }
                Marshal.FreeHGlobal(pAsmInfo);
                Marshal.ReleaseComObject(cache);
            }
            return installed;
        }
    }

    #region Wrapper classes

    internal enum IASSEMBLYCACHE_INSTALL_FLAG : uint
    {
        IASSEMBLYCACHE_INSTALL_FLAG_REFRESH                 = 1,
        IASSEMBLYCACHE_INSTALL_FLAG_FORCE_REFRESH           = 2,
        IASSEMBLYCACHE_INSTALL_FLAG_NOT_TRANSACTIONAL       = 4,
        IASSEMBLYCACHE_INSTALL_FLAG_PUBLISHER_POLICY        = 8
    }

    internal enum CREATE_ASM_NAME_OBJ_FLAGS : uint
    {
        CANOF_PARSE_DISPLAY_NAME   = 0x1
    }

    /// <summary>
    /// Field order and the Unicode string marshalling must match the native structure, because
    /// StructureToPtr copies it into the layout the API reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct FUSION_INSTALL_REFERENCE
    {
        public UInt32 cbSize;
        public UInt32 dwFlags;
        public Guid guidScheme;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string szIdentifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string szNonCannonicalData;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ASSEMBLY_INFO
    {
        public uint cbAssemblyInfo;
        public uint dwAssemblyFlags;
        public ulong uliAssemblySizeInKB;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCurrentAssemblyPathBuf;
        public uint cchBuf;
    }
    #endregion
}
