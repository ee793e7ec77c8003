/*
 * Adds, finds and names assembly references in a Visual Studio project. It declares COM interfaces
 * and enums that match the project reference model by GUID and DispId. The methods themselves work
 * late-bound: they read the project's References property by name through Type.InvokeMember, then
 * call Find, Add, Name and SpecificVersion the same way. AddReferenceToProject calls FindReference
 * first and calls Add only on a miss, so a reference that is already present is returned rather
 * than added twice. The IsChrome flag chooses identical calls in each branch. It changes only how
 * exceptions are handled in FindReference, and whether AddReferenceToProject clears
 * SpecificVersion.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;

namespace ObroVik.OL
{
	internal partial class SolutionManager
	{
		#region COM-compatible interface definitions
		/// <summary>
		/// ComImport binds this declaration to the existing COM interface with this GUID. With no
		/// InterfaceType attribute it is treated as dual, so the member order must match the COM
		/// interface's vtable, and reordering members breaks early-bound calls.
		/// </summary>
		[ComImport, Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386")]
		internal interface Reference
		{
			[DispId(1)]
			object DTE
			{
				[DispId(1)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(2)]
			References Collection
			{
				[DispId(2)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(3)]
			object ContainingProject
			{
                [DispId(3)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(4)]
			void Remove();

			[DispId(5)]
			string Name
			{
				[DispId(5)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(6)]
			prjReferenceType Type
			{
				[DispId(6)]
				get;
			}

			[DispId(7)]
			string Identity
			{
				[DispId(7)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(8)]
			string Path
			{
				[DispId(8)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(9)]
			string Description
			{
				[DispId(9)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(10)]
			string Culture
			{
				[DispId(10)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(11)]
			int MajorVersion
			{
				[DispId(11)]
				get;
			}

			[DispId(12)]
			int MinorVersion
			{
				[DispId(12)]
				get;
			}

			[DispId(13)]
			int RevisionNumber
			{
				[DispId(13)]
				get;
			}

			[DispId(14)]
			int BuildNumber
			{
				[DispId(14)]
				get;
			}

			[DispId(15)]
			bool StrongName
			{
				[DispId(15)]
				get;
			}

			[DispId(16)]
			object SourceProject
			{
                [DispId(16)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			/// <summary>
			/// The only member of Reference with a setter; every other member here is read-only.
			/// </summary>
			[DispId(17)]
			bool CopyLocal
			{
				[DispId(17)]
				get;
				[DispId(17)]
                [param: In]
				set;
			}

			[DispId(18)]
			object this[string ExtenderName]
			{
				[DispId(18)][return: MarshalAs(UnmanagedType.IDispatch)]
				get;
			}

			[DispId(19)]
			object ExtenderNames
			{
				[DispId(19)][return: MarshalAs(UnmanagedType.Struct)]
				get;
			}

			[DispId(20)]
			string ExtenderCATID
			{
				[DispId(20)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(21)]
			string PublicKeyToken
			{
				[DispId(21)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(22)]
			string Version
			{
				[DispId(22)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}
		}

		/// <summary>
		/// DefaultMember("Item") makes Item the default member, so late-bound callers can index the
		/// collection directly.
		/// </summary>
		[ComImport, Guid("B8758EE4-0553-4BC9-8432-440449D35C14"),
		DefaultMember("Item")]
		internal interface References : System.Collections.IEnumerable
        {
			[DispId(1)]
			object DTE
			{
				[DispId(1)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(2)]
			object Parent
			{
                [DispId(2)][return: MarshalAs(UnmanagedType.IDispatch)]
				get;
			}

			[DispId(3)]
			object ContainingProject
			{
                [DispId(3)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(4)]
			int Count
			{
				[DispId(4)]
				get;
			}

			/// <summary>
			/// DispId 0 is the default member. The index is passed as a VARIANT, so a position or a
			/// name can be given.
			/// </summary>
			[DispId(0)][return: MarshalAs(UnmanagedType.Interface)]
			Reference Item([In, MarshalAs(UnmanagedType.Struct)] object index);

			/// <summary>
			/// DispId -4 is the standard enumerator ID, which lets foreach work over the
			/// collection.
			/// </summary>
			[DispId(-4)][return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = CustomMonikerMarshaler)]
			new System.Collections.IEnumerator GetEnumerator();

			[DispId(5)][return: MarshalAs(UnmanagedType.Interface)]
			Reference Find([In, MarshalAs(UnmanagedType.BStr)]string bstrIdentity);

			[DispId(6)][return: MarshalAs(UnmanagedType.Interface)]
            Reference Add([In, MarshalAs(UnmanagedType.BStr)] string bstrPath);

            /// <summary>
            /// Defaults of 0 and an empty string let callers pass only the type library GUID.
            /// </summary>
            [DispId(7)][return: MarshalAs(UnmanagedType.Interface)]
            Reference AddActiveX([In, MarshalAs(UnmanagedType.BStr)] string bstrTypeLibGuid, [In] int lMajorVer = 0, [In] int lMinorVer = 0, [In] int lLocaleId = 0, [In, MarshalAs(UnmanagedType.BStr)] string bstrWrapperTool = "");

			[DispId(8)][return: MarshalAs(UnmanagedType.Interface)]
            Reference AddProject([In, MarshalAs(UnmanagedType.Interface)] object pProject);
		}

		/// <summary>
		/// The project automation object; its References property returns the collection that the
		/// methods below read by name.
		/// </summary>
		[ComImport, Guid("2CFB826F-F6BF-480D-A546-95A0381CC411")]
		internal interface VSProject
		{
			[DispId(1)]
			References References
			{
				[DispId(1)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(2)]
			object BuildManager
			{
				[DispId(2)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(3)]
			object DTE
			{
				[DispId(3)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(4)]
			object Project
			{
				[DispId(4)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(5)][return: MarshalAs(UnmanagedType.Interface)]
			object CreateWebReferencesFolder();

			[DispId(6)]
			object WebReferencesFolder
			{
				[DispId(6)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(7)][return: MarshalAs(UnmanagedType.Interface)]
			object AddWebReference([In, MarshalAs(UnmanagedType.BStr)]string bstrUrl);

			[DispId(8)]
			string TemplatePath
			{
				[DispId(8)][return: MarshalAs(UnmanagedType.BStr)]
				get;
			}

			[DispId(9)]
			void Refresh();

			/// <summary>
			/// Write-only property: it has a setter and no getter.
			/// </summary>
			[DispId(10)]
			bool WorkOffline
			{
				[DispId(10)]
				set;
			}

			[DispId(11)]
			object Imports
			{
				[DispId(11)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(12)]
			object Events
			{
				[DispId(12)][return: MarshalAs(UnmanagedType.Interface)]
				get;
			}

			[DispId(13)]
			void CopyProject([In, MarshalAs(UnmanagedType.BStr)]string bstrDestFolder, [In, MarshalAs(UnmanagedType.BStr)]string bstrDestUNCPath, [In]prjCopyProjectOption copyProjectOption, [In, MarshalAs(UnmanagedType.BStr)]string bstrUsername, [In, MarshalAs(UnmanagedType.BStr)]string bstrPassword);

			[DispId(14)]
			void Exec([In]prjExecCommand command, int bSuppressUI, [In, MarshalAs(UnmanagedType.Struct)]object varIn, [MarshalAs(UnmanagedType.Struct)]out object pVarOut);

			[DispId(15)]
			void GenerateKeyPairFiles([In, MarshalAs(UnmanagedType.BStr)]string strPublicPrivateFile, [In, MarshalAs(UnmanagedType.BStr)]string strPublicOnlyFile = "0");

			[DispId(16)]
			string GetUniqueFilename([In, MarshalAs(UnmanagedType.IDispatch)]object pDispatch, [In, MarshalAs(UnmanagedType.BStr)]string bstrRoot, [In, MarshalAs(UnmanagedType.BStr)]string bstrDesiredExt);
		}


		/// <summary>
		/// These enums take implicit values from 0 upward and cross COM as integers, so their
		/// members must keep this order.
		/// </summary>
		internal enum prjCopyProjectOption
		{
			prjRunFiles,
			prjProjectFiles,
			prjAllFiles
		}

		internal enum prjExecCommand
		{
			prjExecCommandHandleInvalidStartupObject
		}

		internal enum prjReferenceType
		{
			prjReferenceTypeAssembly,
			prjReferenceTypeActiveX
		}
		#endregion
		#region methods
		/// <summary>
		/// Returns the existing or newly added reference, or null on any failure. For example, a
		/// project that has no References property, or an Add that throws, both end with a null
		/// result. TargetProjectObject has to expose a References property, as VSProject does.
		/// </summary>
		internal static object AddReferenceToProject(object TargetProjectObject, string ReferenceFile, string ReferenceDisplayName, bool IsChrome)
		{
			try
			{
				object vReferences = null;
				if (TargetProjectObject != null)
				{
					try
					{
						if (IsChrome)
						{
							vReferences = TargetProjectObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, TargetProjectObject, null);
						}
						else
						{
							vReferences = TargetProjectObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, TargetProjectObject, null);
						}
					}
					catch (Exception)
					{
						// A failed property read is treated as "no reference collection", so the
						// method skips to returning null.
						vReferences = null;
					}
				}

				if (vReferences != null)
				{
					object objObdelixReference = null;
					// The lookup uses ReferenceDisplayName, but Add below takes the file path. On
					// the Chrome path an exception from Find is caught by the outer handler, which
					// traces it and returns null.
					objObdelixReference = FindReference(vReferences, ReferenceDisplayName, IsChrome);
					if (objObdelixReference == null)
					{
						if (IsChrome)
						{
							try
							{
								// Any exception from Add is swallowed and leaves the result null.
								objObdelixReference = vReferences.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, vReferences, new object[] { ReferenceFile, });
							}
							catch (Exception)
							{
							}
						}
						else
						{
							try
							{
								objObdelixReference = vReferences.GetType().InvokeMember("Add", System.Reflection.BindingFlags.InvokeMethod, null, vReferences, new object[] { ReferenceFile, });
							}
							catch (Exception)
							{
							}
						}
					}
					if (objObdelixReference != null)
					{
						try
						{
							// SpecificVersion is always read first, and only then is IsChrome
							// checked. A failure to read or write it is swallowed, and the
							// reference is still returned.
							if (System.Convert.ToBoolean(objObdelixReference.GetType().InvokeMember("SpecificVersion", System.Reflection.BindingFlags.GetProperty, null, objObdelixReference, new Object[] {})) == true && !IsChrome)
							{
								objObdelixReference.GetType().InvokeMember("SpecificVersion", System.Reflection.BindingFlags.SetProperty, null, objObdelixReference, new Object[]{false,});
							}
						}
						catch (Exception)
						{
						}
					}

					return objObdelixReference;
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Returns true only when Find on the project's References returns a non-null object; a
		/// missing collection or any exception gives false.
		/// </summary>
		internal static bool ExistsReference(object TargetProjectObject, string ReferenceDisplayName, bool IsChrome)
		{
			try
			{
				object vReferences = null;
				if (TargetProjectObject != null)
				{
					try
					{
						if (IsChrome)
						{
							vReferences = TargetProjectObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, TargetProjectObject, null);
						}
						else
						{
                            vReferences = TargetProjectObject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, TargetProjectObject, null);
						}
					}
					catch
					{
						vReferences = null;
					}
				}

				if (vReferences != null)
				{
					object vReference = null;
					if (IsChrome)
					{
                        vReference = vReferences.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, vReferences, new object[] { ReferenceDisplayName, });
					}
					else
					{
                        vReference = vReferences.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, vReferences, new object[] { ReferenceDisplayName, });
					}

					return (vReference != null);
				}

				return false;
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}

			return false;
		}

		/// <summary>
		/// Returns null for a null manager. Only the non-Chrome path swallows exceptions from Find;
		/// on the Chrome path they reach the caller.
		/// </summary>
		internal static object FindReference(object refManager, string bstrIdentity, bool IsChrome)
		{
			if (refManager == null)
				return null;

			object reference = null;

			if (IsChrome)
			{
                reference = refManager.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, refManager, new object[] { bstrIdentity, });
			}
			else
			{
				try
				{
                    reference = refManager.GetType().InvokeMember("Find", System.Reflection.BindingFlags.InvokeMethod, null, refManager, new object[] { bstrIdentity, });
				}
				catch (Exception)
				{
				}
			}

			return reference;
		}

		/// <summary>
		/// Returns an empty string for a null reference. Convert.ToString maps a null Name to an
		/// empty string. Exceptions from the Name read reach the caller.
		/// </summary>
		internal static string ReferenceName(object adxxReference, bool IsChrome)
		{
			if (adxxReference == null)
				return string.Empty;

			string refName = string.Empty;

			if (IsChrome)
			{
                refName = System.Convert.ToString(adxxReference.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, adxxReference, new object[] { }));
			}
			else
			{
                refName = System.Convert.ToString(adxxReference.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, adxxReference, new object[] { }));
			}

			return refName;
		}

		/// <summary>
		/// Expects a non-null vsProject: the call goes straight to GetType, and any failure of the
		/// property read reaches the caller.
		/// </summary>
		internal static object GetReferences(object vsProject, bool IsChrome)
		{
			object vReferences = null;
			if (IsChrome)
			{
                vReferences = vsProject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, vsProject, null);
			}
			else
			{
                vReferences = vsProject.GetType().InvokeMember("References", System.Reflection.BindingFlags.GetProperty, null, vsProject, null);
			}

			return vReferences;
		}
		#endregion
	}
}
