/*
 * Walks a Visual Studio project's code model through EnvDTE and hands each matching class to a
 * delegate supplied at construction. The walk goes from project items into child items, then into
 * namespaces and their classes. A class matches when one of its class-kind bases, loaded at
 * runtime by full name, has a name or base-type name equal to one of the given type names. The COM
 * code-model objects fetched inside each loop are released in finally blocks as each step ends.
 * FindClasses is the entry point.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Globalization;
using EnvDTE;

namespace ObroVik.OL
{
	public class ClassFinder
	{
		public delegate void ProcessClassDelegate(EnvDTE.ProjectItem projectItem, EnvDTE.CodeClass codeClass);
		private ProcessClassDelegate ProcessClassMethod;
		internal Object instance;

		/// <summary>
		/// Trims both strings and compares them case-insensitively under the invariant culture, so
		/// " Form " equals "form"; a null argument throws from Trim.
		/// </summary>
		public static bool CompareOBDELIXStrings(string str1, string str2) 
		{
			if(String.Compare(str1.Trim(), str2.Trim(), true, CultureInfo.InvariantCulture) == 0) 
				return true;
			return false;
		}

		public ClassFinder(ProcessClassDelegate ProcessClassMethod)
		{
			this.ProcessClassMethod = ProcessClassMethod;
		}

		/// <summary>
		/// Returns true at the first class-kind base whose loaded type, or that type's direct base,
		/// has a listed name. If Type.GetType cannot load the name and returns null, t.BaseType
		/// throws and the catch moves on to the next base, so such bases never match.
		/// </summary>
		private bool ProcessBases(EnvDTE.ProjectItem projectItem, EnvDTE.CodeClass classObj, string[] TypeNames)
		{
			Type t;
			int l;
			string s;

			EnvDTE.CodeElements bases = null;

			EnvDTE.CodeElement _base = null;

			try 
			{
				bases = classObj.Bases;
				l = bases.Count;
				// EnvDTE collections are 1-based, so the index runs from 1 to Count inclusive.
				for (int i = 1; i <= l; i++) 
				{
					_base = null;
					try 
					{
						_base = bases.Item(i);

						if (_base.Kind == EnvDTE.vsCMElement.vsCMElementClass) 
						{
							s = _base.FullName;
							try 
							{
								t = Type.GetType(s);
								for (int j = 0; j < TypeNames.Length; j++) 
								{
									if(CompareOBDELIXStrings(t.BaseType.Name, TypeNames[j]) || CompareOBDELIXStrings(t.Name, TypeNames[j])) 
										return true;
								}
							} 
							catch 
							{
								continue;
							}

						}
					} 
					finally 
					{
						// Runs even on the early return true, so the matched base is still
						// released.
						if(_base != null && Marshal.IsComObject(_base)) 
							Marshal.ReleaseComObject(_base);
					}
				}
			} 
			finally 
			{
				if(bases != null && Marshal.IsComObject(bases)) 
					Marshal.ReleaseComObject(bases);
			}

			return false;
		}

		private void ProcessClass(EnvDTE.ProjectItem projectItem, EnvDTE.CodeClass _class, string[] TypeNames)
		{
			EnvDTE.CodeElements members = null;
			EnvDTE.CodeElement member = null;
			EnvDTE.vsCMAccess access;
			access = (EnvDTE.vsCMAccess)Convert.ToInt32(_class.GetType().InvokeMember("Access", BindingFlags.GetProperty, null, _class, null));

			// Classes without a matching base return here and never reach the delegate.
			if (!ProcessBases(projectItem, _class, TypeNames)) 
				return;

			try 
			{
				String fullName = _class.FullName;

				// With a null delegate, matching classes are found but nothing is done with them.
				if(ProcessClassMethod != null) 
					ProcessClassMethod(projectItem, _class);
			} 
			finally 
			{
				if(member != null && Marshal.IsComObject(member)) 
					Marshal.ReleaseComObject(member);

				if(members != null && Marshal.IsComObject(members)) 
					Marshal.ReleaseComObject(members);
			}
		}
		
		/// <summary>
		/// Recurses into nested namespaces. Classes are handed to ProcessClass, which does not walk
		/// their members, so classes nested inside classes are not visited.
		/// </summary>
		private void ProcessNamespace(EnvDTE.ProjectItem projectItem, EnvDTE.CodeNamespace _namespace, string[] TypeNames)
		{
			EnvDTE.CodeElements members = null;
			EnvDTE.CodeElement member = null;

			String name = _namespace.FullName;

			try 
			{
				members = _namespace.Members;
				int l = members.Count;
				for (int i = 1; i <= l; i++)
				{
					member = null;
					try 
					{
						// Item and Kind are read through late-bound InvokeMember calls rather than
						// the typed interface.
						member = (EnvDTE.CodeElement)members.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, members, new Object[] { i });
						switch (((vsCMElement)Convert.ToInt32(member.GetType().InvokeMember("Kind", BindingFlags.GetProperty, null, member, null)) ))
						{
							case EnvDTE.vsCMElement.vsCMElementNamespace :
								ProcessNamespace(projectItem, member as EnvDTE.CodeNamespace, TypeNames);
								break;
							case EnvDTE.vsCMElement.vsCMElementClass :
								ProcessClass(projectItem, member as EnvDTE.CodeClass, TypeNames);
								break;
						}
					} 
					finally 
					{
						if(member != null && Marshal.IsComObject(member)) 
							Marshal.ReleaseComObject(member);
					}
				}
			} 
			finally 
			{
				if(members != null && Marshal.IsComObject(members)) 
					Marshal.ReleaseComObject(members);
			}
		}

		/// <summary>
		/// Count is re-read on each pass, and the items fetched here are handed to ProcessItem
		/// without being released.
		/// </summary>
		private void ProcessItems(EnvDTE.ProjectItems projectItems, string[] TypeNames)
		{
			if(projectItems == null)
				return;

			for (int i = 1; i <= projectItems.Count; i++)
				ProcessItem(projectItems.Item(i), TypeNames);
		}

		private void ProcessItem(EnvDTE.ProjectItem projectItem, string[] TypeNames)
		{
			int l;

			EnvDTE.ProjectItem item=null;
			EnvDTE.CodeElement codeElement=null;
			EnvDTE.CodeElements codeElements=null;
			EnvDTE.FileCodeModel fileCodeModel=null;
			EnvDTE.ProjectItems childItems = null;

			try
			{
				if (projectItem == null)
					return;

				try	
				{
					fileCodeModel = projectItem.FileCodeModel;

					// Items without a file code model, such as folders, are searched through their
					// child items instead. Items that have a code model are not searched for
					// children.
					if(fileCodeModel == null) 
					{
						childItems = projectItem.ProjectItems;
						ProcessItems(childItems, TypeNames);
						return;
					}

					try 
					{
						codeElements = fileCodeModel.CodeElements;
						l = codeElements.Count;
					}
					catch
					{
						// If the code elements cannot be read, the item is skipped without notice.
						return;
					}
				
					for (int i = 1; i <= l; i++) 
					{
						codeElement = null;
						try 
						{
							codeElement = codeElements.Item(i);
							switch (codeElement.Kind)
							{
								case EnvDTE.vsCMElement.vsCMElementNamespace :
									ProcessNamespace(projectItem, codeElement as EnvDTE.CodeNamespace, TypeNames);
									break;
								case EnvDTE.vsCMElement.vsCMElementClass :
									ProcessClass(projectItem, codeElement as EnvDTE.CodeClass, TypeNames);
									break;
							}
						}
						finally 
						{
							if(codeElement != null && Marshal.IsComObject(codeElement)) 
								Marshal.ReleaseComObject(codeElement);
						}
					}
					return;
				}
				finally
				{
					if(codeElements != null && Marshal.IsComObject(codeElements)) 
						Marshal.ReleaseComObject(codeElements);

					if(fileCodeModel != null && Marshal.IsComObject(fileCodeModel)) 
						Marshal.ReleaseComObject(fileCodeModel);

					if(item != null && Marshal.IsComObject(item)) 
						Marshal.ReleaseComObject(item);
				}
			} 
			finally 
			{
				if(childItems != null && Marshal.IsComObject(childItems)) 
					Marshal.ReleaseComObject(childItems);
			}
		}
		
		/// <summary>
		/// Any exception that escapes the walk is written to Trace and swallowed. Delegate calls
		/// made before the failure stand, and the rest of the project is not visited.
		/// </summary>
		public void FindClasses(EnvDTE.Project project, string[] TypeNames)
		{
			try
			{
				ProcessItems(project.ProjectItems, TypeNames);
			} 
			catch(Exception E)
			{
				Trace.WriteLine("FindClasses: " + E.Message);
			}
		}
	}
}
