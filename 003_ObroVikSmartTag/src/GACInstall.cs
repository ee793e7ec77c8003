/*
 * Installs, removes and inspects assemblies in the global assembly cache through the native Fusion
 * API. Each method opens its own IAssemblyCache with CreateAssemblyCache and releases it before
 * returning, so the calls share no state and can run in any order. Add and remove attach an
 * install reference built the same way from productName. GetReferenceCount enumerates those
 * references, and IsInstalled only asks whether the cache can describe the assembly.
 */
using System;
using System.Runtime.InteropServices;

namespace ObroVik.SmartTag
{
	internal class GACInstall
	{
		#region pinvoke methods
		[DllImport("Fusion.dll", EntryPoint = "CreateAssemblyCache", CharSet = CharSet.Auto)]
		internal static extern int CreateAssemblyCache([MarshalAs(UnmanagedType.Interface)] out IAssemblyCache ppAsmCache, uint dwReserved);


		[DllImport("Fusion.dll", EntryPoint = "CreateAssemblyNameObject", CharSet = CharSet.Auto)]
		internal static extern int CreateAssemblyNameObject([MarshalAs(UnmanagedType.Interface)] out IAssemblyName ppAssemblyNameObj, [MarshalAs(UnmanagedType.LPWStr)] string szAssemblyName, uint dwFlags, IntPtr pvReserved);

		[DllImport("Fusion.dll", EntryPoint = "CreateInstallReferenceEnum", CharSet = CharSet.Auto)]
		internal static extern int CreateInstallReferenceEnum([MarshalAs(UnmanagedType.Interface)] out IInstallReferenceEnum ppRefEnum, [MarshalAs(UnmanagedType.Interface)] IAssemblyName pName, uint dwFlags, IntPtr pvReserved);
		#endregion

		#region private constants
		/// <summary>
		/// Fusion reference-scheme identifiers; AddAssemblyToCache and RemoveAssemblyFromCache both
		/// use the file-path scheme.
		/// </summary>
		private static readonly Guid FUSION_REFCOUNT_UNINSTALL_SUBKEY_GUID = new Guid("8cedc215-ac4b-488b-93c0-a50a49cb2fb8");
		private static readonly Guid FUSION_REFCOUNT_FILEPATH_GUID = new Guid("b02f9d65-fb77-4f7a-afa5-b391309f11c9");
		private static readonly Guid FUSION_REFCOUNT_OPAQUE_STRING_GUID = new Guid("2ec93463-b0c3-45e1-8364-327e96aea856");	
		private static readonly Guid FUSION_REFCOUNT_MSI_GUID = new Guid("25df0fc1-7f97-4070-add7-4b13bbfd7cb8");	
		#endregion
		#region internal methods
		/// <summary>
		/// Returns Fusion's HRESULT, 0 on success, otherwise the failure code from opening the
		/// cache or from InstallAssembly; the assembly argument goes to InstallAssembly unchanged
		/// as the manifest file path.
		/// </summary>
		internal static int AddAssemblyToCache(string assembly, string productName)
		{
			IAssemblyCache ac = null;
			int hr = CreateAssemblyCache(out ac, 0);
			if(hr == 0)
			{
				// The scheme, identifier and data here match those built in
				// RemoveAssemblyFromCache, so an uninstall names the reference added here; cbSize
				// must equal the marshaled size of the structure.
				var installReference = new FUSION_INSTALL_REFERENCE
					{
						cbSize = (uint) Marshal.SizeOf(typeof (FUSION_INSTALL_REFERENCE)),
						dwFlags = 0,
						guidScheme = FUSION_REFCOUNT_FILEPATH_GUID, 
						szIdentifier = productName,
						szNonCannonicalData = "ObroVik .NET Based Smart Tag"
					};

				// The interface takes a raw pointer, so the structure is copied into unmanaged
				// memory; fDeleteOld is false because the fresh buffer holds nothing to free.
				IntPtr pInstallReference = Marshal.AllocHGlobal((int) installReference.cbSize);
				Marshal.StructureToPtr(installReference, pInstallReference, false);
				hr = ac.InstallAssembly(0, assembly, pInstallReference);
				// Frees the strings the marshaler allocated inside the buffer; this must come
				// before FreeHGlobal releases the buffer itself.
				Marshal.DestroyStructure(pInstallReference, typeof(FUSION_INSTALL_REFERENCE));
				Marshal.FreeHGlobal(pInstallReference);
				Marshal.ReleaseComObject(ac);
			}
			return hr;
		}

		/// <summary>
		/// Returns the HRESULT of opening the cache or of UninstallAssembly; the disposition Fusion
		/// reports is dropped, so callers learn only success or failure, and here assembly is
		/// passed as a display name.
		/// </summary>
		internal static int RemoveAssemblyFromCache(string assembly, string productName)
		{
			IAssemblyCache ac = null;
			uint disposition;
			int hr = CreateAssemblyCache(out ac, 0);
			if(hr == 0)
			{
				var pRef = new FUSION_INSTALL_REFERENCE
					{
						cbSize = (uint) Marshal.SizeOf(typeof (FUSION_INSTALL_REFERENCE)),
						dwFlags = 0,
						guidScheme = FUSION_REFCOUNT_FILEPATH_GUID,
						szIdentifier = productName,
						szNonCannonicalData = "ObroVik .NET Based Smart Tag"
					};

				IntPtr pInstallReference = Marshal.AllocHGlobal((int)pRef.cbSize);
				Marshal.StructureToPtr(pRef, pInstallReference, false);
				hr = ac.UninstallAssembly(
					(uint) UninstallFlags.IASSEMBLYCACHE_UNINSTALL_FLAG_REFZERO, 
					assembly, 
					pInstallReference, 
					out disposition);
				Marshal.DestroyStructure(pInstallReference, typeof(FUSION_INSTALL_REFERENCE));
				Marshal.FreeHGlobal(pInstallReference);
				Marshal.ReleaseComObject(ac);
			}
			return hr;
		}

		/// <summary>
		/// Parses a display name such as "Name, Version=..., Culture=neutral, PublicKeyToken=..."
		/// and steps the reference enumerator until it stops returning 0; a failure in any creation
		/// step yields 0, which looks the same as having no references.
		/// </summary>
		internal static int GetReferenceCount(string assembly)
		{
			int count = 0;
			IAssemblyCache ac = null;
			IAssemblyName an = null;
			IInstallReferenceItem item = null;
			IInstallReferenceEnum en = null;
			if(CreateAssemblyCache(out ac, 0) == 0)
			{
				if(CreateAssemblyNameObject(out an, assembly, (uint)CreateAssemblyNameObjectFlags.CANOF_PARSE_DISPLAY_NAME, IntPtr.Zero) == 0)
				{
					if(CreateInstallReferenceEnum(out en, an, 0, IntPtr.Zero) == 0)
					{
						while(en.GetNextInstallReferenceItem(out item, 0, IntPtr.Zero) == 0)
						{
							count++;
							// Each item is released as soon as it is counted; the enumerator, name
							// and cache are then released in reverse order of creation.
							Marshal.ReleaseComObject(item);
						}
						Marshal.ReleaseComObject(en);
					}
					Marshal.ReleaseComObject(an);
				}
				Marshal.ReleaseComObject(ac);
			}
			return count;
		}

		/// <summary>
		/// True only when QueryAssemblyInfo returns 0; the GETSIZE flag makes this a presence
		/// probe, and the filled structure is never read.
		/// </summary>
		internal static bool IsInstalled(string assembly)
		{
			bool result = false;
			IAssemblyCache ac = null;
			if(CreateAssemblyCache(out ac, 0) == 0)
			{
				var info = new ASSEMBLY_INFO
					{
						cbAssemblyInfo = (uint) Marshal.SizeOf(typeof (ASSEMBLY_INFO))
					};

				IntPtr ptr = Marshal.AllocHGlobal((int)info.cbAssemblyInfo);
				Marshal.StructureToPtr(info, ptr, false);
				if(ac.QueryAssemblyInfo((uint)(QueryAssemblyInfoFlags.QUERYASMINFO_FLAG_GETSIZE), assembly, ptr) == 0)
				{
					result = true;
				}
				Marshal.FreeHGlobal(ptr);
				Marshal.ReleaseComObject(ac);
			}
			return result;
		}
		#endregion

	}
}
