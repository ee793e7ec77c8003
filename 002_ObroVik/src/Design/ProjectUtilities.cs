using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Design;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;

namespace ObroVik.Design
{
	//
	// Utility class for working with ManagedProjectSystem IDE objects.
	//
	internal sealed class ProjectUtilities
	{
		#region Constructor
		/// <summary>
		/// Constructor for utility class.
		/// </summary>
		public ProjectUtilities()
		{
		}
		#endregion

		#region Private Statics
		/// <summary>
		/// Helper function that throws if hr is failure HResult.
		/// </summary>
		/// <param name="hr">The HResult to check.</param>
		/// <returns>Returns int.</returns>
		private static int ThrowOnFailure(int hr)
		{
			// A null list means no failure code is tolerated, so any negative hr throws.
			return ThrowOnFailure(hr, null);
		}

		/// <summary>
		/// Helper function that throws if hr is failure HResult.  This version lets you specify a
		/// list of failure HResults that are expected and should not cause this function to throw.
		/// </summary>
		/// <param name="hr">The HResult to check.</param>
		/// <param name="expectedHRFailure">A list of failure HResults that should not cause this function to throw.</param>
		/// <returns>Returns int.</returns>
		private static int ThrowOnFailure(int hr, params int[] expectedHRFailure)
		{
			if (Failed(hr))
			{
				// Tolerated failure codes are returned rather than thrown. Callers passing a list
				// must check the result themselves.
				if ((expectedHRFailure == null) || (Array.IndexOf(expectedHRFailure, hr) < 0))
				{
					// Not an exception we're prepared to handle, so throw an exception.
					Marshal.ThrowExceptionForHR(hr);
				}
			}
			return hr;
		}

		/// <summary>
		/// Helper function that decides if an HResult indicates failure.
		/// </summary>
		/// <param name="hr">The HResult to test.</param>
		/// <returns>Returns bool</returns>
		private static bool Failed(int hr)
		{
			// The HRESULT severity bit is the sign bit. So S_FALSE (1) counts as success and only
			// negative values fail.
			return (hr < 0);
		}
		#endregion

		#region Static Public Members
		/// <summary>
		/// Helper function that returns the current item identifier from the monitor selection
		/// service.
		/// </summary>
		/// <param name="provider">A service provider object.</param>
		/// <returns>If succeeds returns a valid item id otherwise VSConstants.VSITEMID_NIL.</returns>
		public static uint GetActiveItem(System.IServiceProvider provider)
		{
			// NIL is returned unchanged when the provider or the selection service is absent.
			uint itemid = VSConstants.VSITEMID_NIL;
			if (provider != null)
			{
				IVsMonitorSelection monitorSelection = (IVsMonitorSelection)provider.GetService(typeof(IVsMonitorSelection));
				if (monitorSelection == null)
				{
					return itemid;
				}

				IntPtr hierarchyPtr = IntPtr.Zero;
				IntPtr selectionContainerPtr = IntPtr.Zero;

				try
				{
					// Only the item id is kept. The raw hierarchy and container pointers come back
					// referenced, so finally releases both even if the call throws.
					ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPtr, out itemid, out IVsMultiItemSelect multiItemSelect, out selectionContainerPtr));
				}
				finally
				{
					if (hierarchyPtr != IntPtr.Zero)
					{
						Marshal.Release(hierarchyPtr);
					}

					if (selectionContainerPtr != IntPtr.Zero)
					{
						Marshal.Release(selectionContainerPtr);
					}
				}
			}
			return itemid;
		}

		/// <summary>
		/// Helper function that returns the currently selected project or null.
		/// </summary>
		/// <param name="dte">An _DTE object representing an Extensibility object model DTE (Development Tools Environment) object.</param>
		/// <returns>Returns an EnvDTE.Project object. If no active project could be found, returns null.</returns>
		public static EnvDTE.Project GetActiveProject(EnvDTE._DTE dte)
		{
			EnvDTE.Project project = null;

			Object objProj = dte.ActiveSolutionProjects;
			if (objProj != null && objProj is Array && ((Array)objProj).Length > 0)
			{
				// Only the first active project is used. An empty array or a non-Project entry
				// yields null.
				object objTmpProj = ((Array)objProj).GetValue(0);
				if (objTmpProj != null && objTmpProj is EnvDTE.Project)
				{
					project = (EnvDTE.Project)objTmpProj;
				}
			}

			return project;
		}

		public static string[] GetDeployDependencies(System.IServiceProvider provider, EnvDTE.Project project)
		{
			return GetDeployDependencies(provider, project, null);
		}

		/// <summary>
		/// A null group list defaults to Built and LocalizedResourceDlls. The result is never null:
		/// any failure inside, including a throw, yields an empty array.
		/// </summary>
		public static string[] GetDeployDependencies(System.IServiceProvider provider, EnvDTE.Project project, string[] interestingGroups)
		{
			string[] dependencies = null;

			if (interestingGroups == null)
				interestingGroups = new string[] { "Built", "LocalizedResourceDlls" };
			try
			{
				IVsOutputGroup output;
				int hr;
				// project must be non-null; a null hierarchy or config is handled by the checks
				// below.
				IVsHierarchy hierarchy = GetVsHierarchy(provider, project);
				IVsSolutionBuildManager pSolutionBuildManager = (IVsSolutionBuildManager)provider.GetService(typeof(IVsSolutionBuildManager));
				if (pSolutionBuildManager == null)
				{
					return new string[0];
				}
				IVsProjectCfg[] projectConfig = new IVsProjectCfg[1];
				hr = pSolutionBuildManager.FindActiveProjectCfg(IntPtr.Zero, IntPtr.Zero, hierarchy, projectConfig);
				ThrowOnFailure(hr);

				if (projectConfig[0] == null || !(projectConfig[0] is IVsProjectCfg2))
				{
					return new string[0];
				}
				IVsProjectCfg2 activeCfg = (IVsProjectCfg2)projectConfig[0];

				int maximumCount = 0;
				// This first pass only sums counts to presize the list. For example, Built 3 and
				// LocalizedResourceDlls 2 give capacity 5.
				foreach (string groupName in interestingGroups)
				{
					uint[] count = new uint[1];
					hr = activeCfg.OpenOutputGroup(groupName, out output);
					ThrowOnFailure(hr);
					hr = output.get_DeployDependencies(0, null, count);
					ThrowOnFailure(hr);
					maximumCount += (int)count[0];
				}

				ArrayList finalDependencies = new ArrayList(maximumCount);
				foreach (string groupName in interestingGroups)
				{
					uint[] count = new uint[1];
					hr = activeCfg.OpenOutputGroup(groupName, out output);
					ThrowOnFailure(hr);
					// Each group is reopened and recounted here rather than reusing the first
					// pass's counts.
					hr = output.get_DeployDependencies(0, null, count);
					ThrowOnFailure(hr);
					IVsDeployDependency[] current = new IVsDeployDependency[(int)count[0]];
					if (count[0] > 0)
					{
						// count[0] is passed as the number to fetch and also receives the number
						// returned.
						hr = output.get_DeployDependencies(count[0], current, count);
						ThrowOnFailure(hr);
						foreach (IVsDeployDependency dependency in current)
						{
							hr = dependency.get_DeployDependencyURL(out string urlPath);
							ThrowOnFailure(hr);
							// Null or empty URLs are dropped, so the result can be shorter than
							// the summed counts.
							if (urlPath != null && urlPath.Length > 0)
							{
								finalDependencies.Add(urlPath);
							}
						}
					}
				}
				dependencies = new string[finalDependencies.Count];
				finalDependencies.CopyTo(dependencies, 0);
			}
			catch
			{
				dependencies = new string[0];
			}
			return dependencies;
		}

		public static IVsHierarchy GetVsHierarchy(System.IServiceProvider provider, EnvDTE.Project project)
		{
			return GetVsHierarchy(provider, project, true);
		}

		/// <summary>
		/// With throwOnFailure false, a failing HResult is ignored and null comes back when no
		/// hierarchy was produced. A missing IVsSolution gives null whatever the flag.
		/// </summary>
		public static IVsHierarchy GetVsHierarchy(System.IServiceProvider provider, EnvDTE.Project project, bool throwOnFailure)
		{
			IVsHierarchy vsHierarchy;

			IVsSolution solution = (IVsSolution)provider.GetService(typeof(IVsSolution));
			if (solution == null)
			{
				return null;
			}

			// project must be non-null; the project is looked up by its UniqueName.
			int hr = solution.GetProjectOfUniqueName(project.UniqueName, out vsHierarchy);
			if (throwOnFailure)
			{
				ThrowOnFailure(hr);
			}
			if (vsHierarchy == null)
			{
				return null;
			}
			return vsHierarchy;
		}

		public static bool IsCriticalException(Exception ex)
		{
			// These four types are the ones a caller can rethrow instead of swallowing.
			return ex is NullReferenceException
				  || ex is StackOverflowException
				  || ex is OutOfMemoryException
				  || ex is System.Threading.ThreadAbortException;
		}

		/// <summary>
		/// Helper function that returns the hierarchy of the project item obtained from the service provider, or null if there is none.
		/// </summary>
		/// <param name="provider">A service provider object.</param>
		/// <param name="itemId">An item identifier of the item selected in VS.</param>
		/// <param name="hierarchy">A Microsoft.VisualStudio.Shell.Interop.IVsHierarchy object representing the selected hierarchy in Visual Studio, or null if there is none.</param>
		internal static void GetHierarchyFromProjectItem(System.IServiceProvider provider, out uint itemId, out IVsHierarchy hierarchy)
		{
			itemId = 0xfffffffe;
			hierarchy = null;
			EnvDTE.ProjectItem projectItem = (EnvDTE.ProjectItem)provider.GetService(typeof(EnvDTE.ProjectItem));
			if (projectItem != null && projectItem.ContainingProject != null)
			{
				hierarchy = ProjectUtilities.GetVsHierarchy(provider, projectItem.ContainingProject, false);
				// Only a hierarchy that is also an IVsProject can map the file to an item id.
				// Otherwise hierarchy may be set while itemId keeps its initial value.
				if (hierarchy is IVsProject vsProject)
				{
					// EnvDTE FileNames is 1-based, so index 1 is the item's first file.
					vsProject.IsDocumentInProject(projectItem.get_FileNames(1), out int pfFound, new VSDOCUMENTPRIORITY[1], out itemId);
					if (pfFound == 0)
					{
						//The selection won't be found in the IVsProject function above when trying to get the itemid of the project itself.
						itemId = VSConstants.VSITEMID_ROOT;
					}
				}
			}
		}

		/// <summary>
		/// Helper function that returns the currently selected hierarchy, or null if none is selected.
		/// </summary>
		/// <param name="provider">A service provider object.</param>
		/// <param name="itemId">An item identifier of the item selected in VS.</param>
		/// <param name="hierarchy">A <see cref="Microsoft.VisualStudio.Shell.Interop.IVsHierarchy"/> object representing the selected hierarchy in Visual Studio, or <see langword="null"/> if there is none.</param>
		public static void GetHierarchyFromMonitorSelectionService(System.IServiceProvider provider, out uint itemId, out IVsHierarchy hierarchy)
		{
			itemId = VSConstants.VSITEMID_NIL;
			hierarchy = null;
			IVsMonitorSelection monitorSelection = (IVsMonitorSelection)provider.GetService(typeof(IVsMonitorSelection));
			if (monitorSelection != null)
			{
				IntPtr ppHier = IntPtr.Zero;
				IntPtr ppSC = IntPtr.Zero;
				try
				{
					ThrowOnFailure(monitorSelection.GetCurrentSelection(out ppHier, out itemId, out IVsMultiItemSelect multiItemSelect, out ppSC));
					if (ppHier != IntPtr.Zero)
					{
						// The managed wrapper holds its own reference, so the raw pointer can be
						// released in finally and the returned hierarchy stays usable.
						hierarchy = Marshal.GetObjectForIUnknown(ppHier) as IVsHierarchy;
					}
				}
				finally
				{
					if (ppHier != IntPtr.Zero)
					{
						Marshal.Release(ppHier);
					}
					if (ppSC != IntPtr.Zero)
					{
						Marshal.Release(ppSC);
					}
				}
			}
		}

		/// <summary>
		/// Queries the service specified by the serviceId from a
		/// Microsoft.VisualStudio.OLE.Interop.IServiceProvider.
		/// </summary>
		private static object QueryService(Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider, Guid interfaceId, Guid serviceId)
		{
			IntPtr ptr;
			object objectForIUnknown;
			int result = serviceProvider.QueryService(ref serviceId, ref interfaceId, out ptr);
			if (result == 0)
			{
				try
				{
					if (ptr != IntPtr.Zero)
					{
						objectForIUnknown = Marshal.GetObjectForIUnknown(ptr);
						return objectForIUnknown;
					}
				}
				finally
				{
					Marshal.Release(ptr);
				}
			}
			return null;
		}

		/// <devdoc>
		/// Gets the IVsDesignTimeAssemblyResolution from the service provider for the project.
		/// This is the service that resolves assemblies based on the target version (e.g. Project
		/// Retargeting feature).
		/// </devdoc>
		internal static IVsDesignTimeAssemblyResolution GetProjectAssemblyResolution(System.IServiceProvider provider, IVsHierarchy hierarchy)
		{
			Microsoft.VisualStudio.OLE.Interop.IServiceProvider proxy;
			// Lookup order: the passed hierarchy, the IVsHierarchy service, the project item's
			// containing project, the global resolution service, then the current selection.
			IVsProject project2 = (hierarchy as IVsProject ?? provider.GetService(typeof(IVsHierarchy)) as IVsProject);
			if (project2 == null)
			{
				uint projectId; IVsHierarchy project3;
				GetHierarchyFromProjectItem(provider, out projectId, out project3);
				if (project3 == null)
				{
					// If the global service exists it is returned at once, so the current
					// selection is consulted only when it is absent.
					IVsDesignTimeAssemblyResolution projectAssemblyResolution = provider.GetService(typeof(SVsDesignTimeAssemblyResolution)) as IVsDesignTimeAssemblyResolution;
					if (projectAssemblyResolution != null)
					{
						return projectAssemblyResolution;
					}
					GetHierarchyFromMonitorSelectionService(provider, out projectId, out project3);
				}
				project2 = (project3 as IVsProject);
			}
			// The service is taken from the root item's context, so it resolves against that
			// project rather than globally.
			if (project2 != null && project2.GetItemContext(VSConstants.VSITEMID_ROOT, out proxy) == VSConstants.S_OK)
			{
				return (IVsDesignTimeAssemblyResolution)QueryService(proxy, typeof(IVsDesignTimeAssemblyResolution).GUID, typeof(SVsDesignTimeAssemblyResolution).GUID);
			}
			return null;
		}

		#region GetTargetFrameworkProvider
		public static VsTargetFrameworkProvider GetTargetFrameworkProvider(System.IServiceProvider provider,
															   IDesignTimeAssemblyLoader assemblyLoader,
															   IVsHierarchy hierarchy,
															   object instance)
		{
			IVsSmartOpenScope iSmartScope = provider.GetService(typeof(SVsSmartOpenScope)) as IVsSmartOpenScope;
			IVsDesignTimeAssemblyResolution designTimeAssemblyResolution = GetProjectAssemblyResolution(provider, hierarchy);
			if (designTimeAssemblyResolution == null)
			{
				return null;
			}

			// With no instance, no type description provider is handed to the framework provider.
			if (instance == null)
			{
				return new VsTargetFrameworkProvider(designTimeAssemblyResolution, assemblyLoader, iSmartScope);
			}

			return new VsTargetFrameworkProvider(designTimeAssemblyResolution, assemblyLoader, TypeDescriptor.GetProvider(instance), iSmartScope);
		}

		/// <devdoc>
		/// A convenience version that looks up the IDesignTimeAssemblyLoader from the service provider.
		/// </devdoc>
		public static VsTargetFrameworkProvider GetTargetFrameworkProvider(System.IServiceProvider provider, object instance)
		{
			IDesignTimeAssemblyLoader assemblyLoader = provider.GetService(typeof(IDesignTimeAssemblyLoader)) as IDesignTimeAssemblyLoader;
			// The hierarchy is passed as null, so resolution falls back to the service provider,
			// the project item and the selection.
			return ProjectUtilities.GetTargetFrameworkProvider(provider, assemblyLoader, null, instance);
		}

		#endregion

		#endregion
	}
}
