/*
 * Provides static helpers for inspecting .NET assemblies, launching help topics, running FTP
 * requests, probing file locks and formatting errors, plus a type-description provider that
 * redirects designer metadata. Assembly inspection runs in a throwaway AppDomain. A static entry
 * point creates the domain, unwraps a Utilities proxy inside it and calls an instance method that
 * loads the target file and fills ref arguments, then unloads the domain and the loaded assembly
 * with it. The instance methods return a failure as an Exception instead of throwing, and the
 * static caller rethrows it. The FTP helpers build every request through FtpGetRequest, read
 * replies through FtpGetStringResponse, and turn failures into false or null.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Security.Policy;

namespace ObroVik.Projects.Common
{
	internal partial class Utilities : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Sits over a parent provider and hands out the rewriting descriptor only for queries that
		/// come with an instance.
		/// </summary>
		public class OBDELIXCustomTypeDescriptionProvider : TypeDescriptionProvider
		{
			public OBDELIXCustomTypeDescriptionProvider(TypeDescriptionProvider parent) : base(parent) { }

			/// <summary>
			/// When instance is null, as in a query for a type alone, the parent's descriptor is
			/// returned untouched. Otherwise it is wrapped, so attributes and properties pass
			/// through the name rewrite in OBDELIXCustomTypeDescriptor.
			/// </summary>
			public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
			{
				ICustomTypeDescriptor originalDescriptor = base.GetTypeDescriptor(objectType, instance);
				if (instance != null)
				{
					ICustomTypeDescriptor cpd = new OBDELIXCustomTypeDescriptor(originalDescriptor);
					return cpd;
				}
				return originalDescriptor;
			}
		}
		/// <summary>
		/// Layered over the parent descriptor. Class-level designer attributes and per-property
		/// converter and editor attributes that name ObroVik.Design.2005 are rebuilt to name
		/// ObroVik.Design.2022 at the running assembly's version.
		/// </summary>
		public class OBDELIXCustomTypeDescriptor : CustomTypeDescriptor
		{
			internal OBDELIXCustomTypeDescriptor(ICustomTypeDescriptor parent) : base(parent) { }

			public override AttributeCollection GetAttributes()
			{
				AttributeCollection properties = base.GetAttributes();
				if (properties != null && properties.Count > 0)
				{
					DesignerAttribute da = properties[typeof(DesignerAttribute)] as DesignerAttribute;
					DesignerSerializerAttribute dsa = properties[typeof(DesignerSerializerAttribute)] as DesignerSerializerAttribute;
					// The collection is rebuilt only when a designer or serializer attribute
					// carries a type name. Otherwise the base collection is returned as is.
					if ((da != null && !string.IsNullOrEmpty(da.DesignerTypeName)) || (dsa != null && !string.IsNullOrEmpty(dsa.SerializerTypeName)))
					{
						System.Collections.Generic.List<Attribute> newAttributes = new System.Collections.Generic.List<Attribute>(properties.Count);
						string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
						for (int i = 0; i < properties.Count; i++)
						{
							if (properties[i] is DesignerAttribute)
							{
								da = properties[i] as DesignerAttribute;
								// The continue skips the generic Add below, so the old attribute
								// is replaced rather than kept next to the new one. Designer
								// attributes that don't name the old assembly fall through and are
								// copied.
								if (da.DesignerTypeName.Contains("ObroVik.Design.2005"))
								{
									newAttributes.Add(new DesignerAttribute(da.DesignerTypeName.Replace("ObroVik.Design.2005", string.Format("ObroVik.Design.2022, Version={0}, Culture=neutral, PublicKeyToken=4416dd98f0861965", version)), da.DesignerBaseTypeName));
									continue;
								}
							}
							else if (properties[i] is DesignerSerializerAttribute)
							{
								dsa = properties[i] as DesignerSerializerAttribute;
								if (dsa.SerializerTypeName.Contains("ObroVik.Design.2005"))
								{
									newAttributes.Add(new DesignerSerializerAttribute(dsa.SerializerTypeName.Replace("ObroVik.Design.2005", string.Format("ObroVik.Design.2022, Version={0}, Culture=neutral, PublicKeyToken=4416dd98f0861965", version)), dsa.SerializerBaseTypeName));
									continue;
								}
							}
							newAttributes.Add(properties[i]);
						}
						// Built from the list, so the original attribute order is kept with the
						// replacements in place.
						properties = new AttributeCollection(newAttributes.ToArray());
					}
				}
				return properties;
			}

			/// <summary>
			/// Both GetProperties overloads go through Wrap, so filtered and unfiltered lookups see
			/// the same rewritten converters and editors.
			/// </summary>
			public override PropertyDescriptorCollection GetProperties()
			{
				return Wrap(base.GetProperties());
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return Wrap(base.GetProperties(attributes));
			}

			/// <summary>
			/// Walks the properties one by one. A property that is not browsable, or has no
			/// string-named converter or editor, is added unchanged; the rest get a new attribute
			/// array and a chained descriptor.
			/// </summary>
			static PropertyDescriptorCollection Wrap(PropertyDescriptorCollection properties)
			{
				System.Collections.Generic.List<PropertyDescriptor> res = new System.Collections.Generic.List<PropertyDescriptor>(properties.Count);
				string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				foreach (PropertyDescriptor item in properties)
				{
					PropertyDescriptor targetDescriptor = item;
					TypeConverterAttribute typeConverterAttr = item.Attributes[typeof(TypeConverterAttribute)] as TypeConverterAttribute;
					EditorAttribute editorAttr = item.Attributes[typeof(EditorAttribute)] as EditorAttribute;
					if (item.IsBrowsable && item.Attributes.Count > 0 && ((typeConverterAttr != null && !string.IsNullOrEmpty(typeConverterAttr.ConverterTypeName))
						|| (editorAttr != null && !string.IsNullOrEmpty(editorAttr.EditorTypeName))))
					{
						System.Collections.Generic.List<Attribute> attrs = new System.Collections.Generic.List<Attribute>();
						for (int k = 0; k < item.Attributes.Count; k++)
						{
							if (item.Attributes[k] is TypeConverterAttribute)
							{
								TypeConverterAttribute typeConverterAttribute = item.Attributes[k] as TypeConverterAttribute;
								if (typeConverterAttribute.ConverterTypeName.Contains("ObroVik.Design.2005"))
								{
									var typeConverterName = typeConverterAttribute.ConverterTypeName.Replace("ObroVik.Design.2005",
										string.Format("ObroVik.Design.2022, Version={0}, Culture=neutral, PublicKeyToken=4416dd98f0861965", version));
									attrs.Add(new TypeConverterAttribute(typeConverterName));
								}
							}
							else if (item.Attributes[k] is EditorAttribute)
							{
								EditorAttribute editorAttribute = item.Attributes[k] as EditorAttribute;
								if (editorAttribute.EditorTypeName.Contains("ObroVik.Design.2005"))
								{
									var editorTypeName = editorAttribute.EditorTypeName.Replace("ObroVik.Design.2005",
										string.Format("ObroVik.Design.2022, Version={0}, Culture=neutral, PublicKeyToken=4416dd98f0861965", version));
									attrs.Add(new EditorAttribute(editorTypeName, editorAttribute.EditorBaseTypeName));
								}
							}
							else
								attrs.Add(item.Attributes[k]);
						}
						// The chained descriptor carrying the rebuilt attributes takes the place
						// of the original in the result.
						targetDescriptor = new OBDELIXChainedPropertyDescriptor(item, attrs.ToArray());
					}
					res.Add(targetDescriptor);
				}
				// Passing true makes the returned collection read-only.
				return new PropertyDescriptorCollection(res.ToArray(), true);
			}
		}
		public partial class OBDELIXChainedPropertyDescriptor : PropertyDescriptor
		{
			/// <summary>
			/// Holds the wrapped descriptor. The base(parent, attributes) call takes the name from
			/// it and combines its attributes with the given array.
			/// </summary>
			readonly PropertyDescriptor parent;

			public OBDELIXChainedPropertyDescriptor(PropertyDescriptor parent, Attribute[] attributes) : base(parent, attributes)
			{
				this.parent = parent;
			}
		}

		/// <summary>
		/// Chooses what to launch from topicID and dteVersion, then starts it. Mail and URL topics
		/// come first and ignore the version; the other branches build a help query for the help
		/// viewer that belongs to each version.
		/// </summary>
		public static void StartHelpProcess(string dteVersion, string topicID, string subNamespace)
		{
			Process process = null;
			using (process = new Process())
			{
				// Mail and URL topics become the file name themselves, so the shell opens them
				// with their registered handler.
				if (topicID.StartsWith("mailto:"))
					process.StartInfo.FileName = topicID;
				else if (PathUtil.IsUrl(topicID))
					process.StartInfo.FileName = topicID;
				else if (dteVersion == "10.0")
				{
					process.StartInfo.FileName = "ms-xhelp:///?method=f1&query=" + topicID + "&product=VS&productVersion=100&locale=en-US";
				}
				else if (dteVersion == "11.0")
				{
					// For 11.0, 12.0 and 14.0 the viewer path comes from AppRoot under a versioned
					// Help key. If the key, the value or HlpViewer.exe is missing, FileName stays
					// unset.
					using (OBDELIXRegistry regRoot = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.0", false))
					{
						if (regRoot.CurrentKey != null)
						{
							string installPath = (string)regRoot.CurrentKey.GetValue("AppRoot", string.Empty);
							if (!string.IsNullOrEmpty(installPath))
							{
								installPath = Path.Combine(installPath, "HlpViewer.exe");
								if (File.Exists(installPath))
								{
									process.StartInfo.FileName = installPath;
									process.StartInfo.Arguments = "/catalogName VisualStudio11 /helpQuery \"ms-xhelp:///?method=toc&id=" + topicID + "&product=vs&productversion=100&locale=en-us\"";
								}
							}
						}
					}
				}
				else if (dteVersion == "12.0")
				{
					using (OBDELIXRegistry regRoot = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.1", false))
					{
						if (regRoot.CurrentKey != null)
						{
							string installPath = (string)regRoot.CurrentKey.GetValue("AppRoot", string.Empty);
							if (!string.IsNullOrEmpty(installPath))
							{
								installPath = Path.Combine(installPath, "HlpViewer.exe");
								if (File.Exists(installPath))
								{
									process.StartInfo.FileName = installPath;
									process.StartInfo.Arguments = "/catalogName VisualStudio12 /helpQuery \"ms-xhelp:///?method=toc&id=" + topicID + "&product=vs&productversion=100&locale=en-us\"";
								}
							}
						}
					}
				}
				else if (dteVersion == "14.0")
				{
					using (OBDELIXRegistry regRoot = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.2", false))
					{
						if (regRoot.CurrentKey != null)
						{
							string installPath = (string)regRoot.CurrentKey.GetValue("AppRoot", string.Empty);
							if (!string.IsNullOrEmpty(installPath))
							{
								installPath = Path.Combine(installPath, "HlpViewer.exe");
								if (File.Exists(installPath))
								{
									process.StartInfo.FileName = installPath;
									process.StartInfo.Arguments = "/catalogName VisualStudio14 /helpQuery \"ms-xhelp:///?method=toc&id=" + topicID + "&product=vs&productversion=100&locale=en-us\"";
								}
							}
						}
					}
				}
				else if (dteVersion == "15.0" || dteVersion == "16.0" || dteVersion == "17.0")
				{
					// A pointer size of 8 means a 64-bit process. That process reads the v2.3 key
					// through LocalMachine32, the 32-bit registry view, while a 32-bit process
					// uses LocalMachine.
					if (Marshal.SizeOf(typeof(IntPtr)) == 8)
					{
						using (OBDELIXRegistryKey baseREG = OBDELIXRegistry.LocalMachine32.OpenSubKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
						{
							if (baseREG != null)
							{
								object regValue = null;
								string appRoot;
								// GetValue reports success through its return value and hands the
								// value back through regValue.
								if (baseREG.GetValue("AppRoot", ref regValue))
								{
									appRoot = (string)regValue;
									if (!string.IsNullOrEmpty(appRoot))
									{
										appRoot = Path.Combine(appRoot, "HlpViewer.exe");
										if (File.Exists(appRoot))
										{
											process.StartInfo.FileName = appRoot;
											process.StartInfo.Arguments = "/catalogName VisualStudio15 /helpQuery \"ms-xhelp:///?method=toc&id=" + topicID + "&product=vs&productversion=100&locale=en-us\"";
										}
									}
								}
							}
						}
					}
					else
					{
						using (OBDELIXRegistry regRoot = OBDELIXRegistry.LocalMachine.OpenKey("SOFTWARE\\Microsoft\\Help\\v2.3", false))
						{
							if (regRoot.CurrentKey != null)
							{
								string installPath = (string)regRoot.CurrentKey.GetValue("AppRoot", string.Empty);
								if (!string.IsNullOrEmpty(installPath))
								{
									installPath = Path.Combine(installPath, "HlpViewer.exe");
									if (File.Exists(installPath))
									{
										process.StartInfo.FileName = installPath;
										process.StartInfo.Arguments = "/catalogName VisualStudio15 /helpQuery \"ms-xhelp:///?method=toc&id=" + topicID + "&product=vs&productversion=100&locale=en-us\"";
									}
								}
							}
						}
					}
				}
				else if (dteVersion == "8.0" || dteVersion == "9.0")
				{
					process.StartInfo.Arguments = "/helpcol ms-help://obrovik." + subNamespace + " /LaunchFKeywordTopic " + topicID;
					process.StartInfo.FileName = "dexplore.exe";
				}
				// If no branch set FileName, because the version is unknown or no viewer was
				// found, Start throws InvalidOperationException. The using disposes only the
				// Process object, not the launched program.
				process.Start();
			}
		}

		public static void ExamineAssembly(bool scanDependencies, string assemblyfile, IntPtr handle, ref string processor, ref string version, ref string publicToken, ref string culture, ref string dependencies, ref string appName, ref string publisher, ref int apps,  ref string imageRuntimeVersion)
		{
			Evidence evidence = null;
			AppDomain authDomain = null;
			Utilities proxy;

			const string domainName = "adxregistrator";
			string filename = Path.GetFullPath(assemblyfile);

			AppDomain runningDomain = null;
			try
			{
				AppDomainSetup info = new AppDomainSetup();

				// With shadow copying off and ApplicationBase set to the assembly's folder, the
				// child domain loads the file and its neighbours straight from that folder.
				info.ShadowCopyFiles = "false";
				info.ApplicationBase = Path.GetDirectoryName(assemblyfile);

				runningDomain = AppDomain.CurrentDomain;
				// Attached to the calling domain before the proxy is created. It answers every
				// failed resolve with this assembly, and the finally block detaches it so it does
				// not outlive the call.
				runningDomain.AssemblyResolve += AssemblyResolveEventHandler;

				authDomain = AppDomain.CreateDomain(domainName, evidence, info);
				if (authDomain == null)
					throw new ApplicationException("Unable to create an instance of the AppDomain class.");
				
				// Loads this assembly's own file in the child domain. Because Utilities is a
				// MarshalByRefObject, the result is a proxy, so GetAssemblyInfo runs in the child
				// domain and the ref arguments are copied back on return.
				proxy = authDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(Utilities)).Location, typeof(Utilities).FullName) as Utilities;
				if (proxy != null)
				{
					Exception exception = proxy.GetAssemblyInfo(scanDependencies, filename, ref processor, ref version, ref publicToken, ref culture, ref dependencies, ref appName, ref publisher, ref apps, ref imageRuntimeVersion);
					if (exception !=  null)
						throw exception;
				}
				else
					throw new ApplicationException("Unable to create proxy for the Registrator class.");
			}
			finally
			{
				if (runningDomain != null)
					runningDomain.AssemblyResolve -= AssemblyResolveEventHandler;
				// Unloading in finally also runs when the proxy call fails, so the examined
				// assembly is discarded with the domain either way.
				if (authDomain != null)
					AppDomain.Unload(authDomain);
			}
		}

		/// <summary>
		/// Returns the Utilities assembly for every request, whatever args.Name asks for.
		/// </summary>
		private static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
		{
			return typeof(Utilities).Assembly;
		}

		/// <summary>
		/// Runs inside the child domain and does not throw. Any error becomes a new Exception
		/// holding only the original message. Ref outputs set before the failure keep their values.
		/// </summary>
		public Exception GetAssemblyInfo(bool scanDependencies, string assemblyfile, ref string processor, ref string version, ref string publicToken, ref string culture, ref string dependencies, ref string appName, ref string publisher, ref int apps, ref string imageRuntimeVersion)
		{
			Exception exception = null;
			Assembly asm;
			try
			{
				asm = LoadFrom(assemblyfile);
				if (asm != null)
				{
					AssemblyName asmName = asm.GetName();
					processor = asmName.ProcessorArchitecture.ToString();
					// ToString(4) always yields four parts, such as 1.0.0.0.
					version = asmName.Version.ToString(4);

					imageRuntimeVersion = asm.ImageRuntimeVersion;

					byte[] pubToken = asmName.GetPublicKeyToken();
					// Each token byte becomes two lowercase hex digits appended to publicToken.
					// Bytes 0 to 15 need the added zero: 0x0A gives "0a" and 0xB7 gives "b7".
					for (int i = 0; i < pubToken.Length; i++)
					{
						if (pubToken[i] > 15)
							publicToken = publicToken + pubToken[i].ToString("x");
						else
							publicToken = publicToken + "0" + pubToken[i].ToString("x");
					}

					culture = asmName.CultureInfo.Name;
					// The invariant culture has an empty name, which is reported as "neutral".
					if (IsNullOrEmpty(culture))
						culture = "neutral";

					// Only the first product attribute and the first company attribute are read.
					object[] attrsLocal = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
					if (attrsLocal.Length > 0 && attrsLocal[0] as AssemblyProductAttribute != null)
						appName = (attrsLocal[0] as AssemblyProductAttribute).Product;
					attrsLocal = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
					if (attrsLocal.Length > 0 && attrsLocal[0] as AssemblyCompanyAttribute != null)
						publisher = (attrsLocal[0] as AssemblyCompanyAttribute).Company;

					object o = null;
					Type baseType;
					string s;
					// Only each class's direct base type name is tested, so indirect subclasses
					// don't match. The flags are OR-ed into apps, which keeps bits from earlier
					// types and from the caller's starting value.
					foreach (Type asmType in asm.GetTypes())
					{
						if (asmType.IsClass && asmType.BaseType != null)
						{
							baseType = asmType.BaseType;
							s = baseType.Name;
							if (IndexOfOBDELIXString(s, "OBDELIXAddinModule") >= 0)
							{
								// Needs a public parameterless constructor. SupportedApps is read
								// by reflection and converted to int. The finally block calls
								// Dispose even when the read fails, and that failure then reaches
								// the outer catch.
								o = Activator.CreateInstance(asmType);
								if (o != null)
								{
									// OBDELIXAddinModule
									try
									{
										apps = apps | Convert.ToInt32(o.GetType().InvokeMember("SupportedApps",  BindingFlags.GetProperty, null, o, null));
									}
									finally
									{
										if (o != null)
											o.GetType().InvokeMember("Dispose", BindingFlags.InvokeMethod, null, o, null);
									}
								}
							}
							else if (IndexOfOBDELIXString(s, "ADXRTDServerModule") >= 0)
								apps = apps | (int)AppPlatform.ptExcel;
							else if (IndexOfOBDELIXString(s, "ADXXLLModule") >= 0)
								apps = apps | (int)AppPlatform.ptExcel;
							else if (IndexOfOBDELIXString(s, "OBDELIXSmartTagModule") >= 0)
								apps = apps | (int)(AppPlatform.ptExcel | AppPlatform.ptWord | AppPlatform.ptPowerPoint | AppPlatform.ptOutlook);
							else if (IndexOfOBDELIXString(s, "ADXIEModule") >= 0 || IndexOfOBDELIXString(s, "ADXIEToolbarModule") >= 0 || IndexOfOBDELIXString(s, "ADXIEBarModule") >= 0)
								apps = apps | (int)AppPlatform.ptIE;
						}
					}

					if (scanDependencies)
					{
						SortedList ht = new SortedList();

						AssemblyName[] dependentAssemblies = asm.GetReferencedAssemblies();
						// Inside the child domain this is the ApplicationBase, which is the
						// examined assembly's folder.
						string dir = AppDomain.CurrentDomain.BaseDirectory;
						string filePath;
						for (int i = 0; i < dependentAssemblies.Length; i++)
						{
							// A reference whose Name.dll sits in that folder is recorded directly
							// and not walked further. Every other reference is loaded and walked
							// by ScanDependencies.
							filePath = Path.Combine(dir, dependentAssemblies[i].Name + ".dll");
							if (File.Exists(filePath))
								ht[dependentAssemblies[i].Name] = filePath;
							else
								ScanDependencies(dependentAssemblies[i], ht);
						}
						// The SortedList is keyed by simple name, so each name appears once and
						// the paths come out in key order joined by ";", for example
						// "C:\a\A.dll;C:\a\B.dll".
						for (int i = 0; i < ht.Count; i++)
						{
							if (dependencies != string.Empty)	
								dependencies = dependencies + ";";
							dependencies = dependencies + ht.GetValueList()[i]?.ToString();
						}
					}

				}
			}
			catch (Exception e)
			{
				exception = new Exception(e.Message);
			}
			finally
			{
				asm = null;
			}
			
			return exception;
 		}

		/// <summary>
		/// Recursively adds an assembly and its references to dpnList, keyed by simple name.
		/// </summary>
		private void ScanDependencies(AssemblyName assembly, SortedList dpnList)
		{
			bool shouldContinue = false;
			object[] attributes = null;
			Assembly asm = null;

			try
			{
				// A load failure leaves asm null, and the reference is skipped without any report.
				asm = AppDomain.CurrentDomain.Load(assembly.FullName);
			}
			catch (Exception)
			{
			}

			if (asm != null)
			{
				// A GAC assembly is recorded only when it carries PrimaryInteropAssemblyAttribute,
				// or a company attribute whose text lacks the company name tested here. Assemblies
				// outside the GAC are always recorded.
				if (asm.GlobalAssemblyCache)
				{
					attributes = asm.GetCustomAttributes(false);
					for (int i = 0; i < attributes.Length; i++)
					{
						if (attributes[i] is PrimaryInteropAssemblyAttribute)
						{
							if (!dpnList.ContainsKey(asm.GetName().Name))
								dpnList[asm.GetName().Name] = asm.Location;
						}
						else if (attributes[i] is AssemblyCompanyAttribute)
						{
							if (IndexOfOBDELIXString((attributes[i] as AssemblyCompanyAttribute).Company, "Microsoft") == -1)
							{
								if (!dpnList.ContainsKey(asm.GetName().Name))
									dpnList[asm.GetName().Name] = asm.Location;
							}
							else
							{
								// A matching company ends the attribute scan and blocks recursion
								// into its references. A primary interop attribute seen earlier in
								// the loop has already recorded the assembly.
								shouldContinue = true;
								break;
							}
						}
					}
				}
				else
				{
					if (!dpnList.ContainsKey(asm.GetName().Name))
						dpnList[asm.GetName().Name] = asm.Location;
				}

				// checkList lives on the instance, not per call, so each assembly's references are
				// walked at most once per Utilities instance and reference cycles end. The
				// ContainsKey checks on dpnList keep the first location seen for a name.
				if (!shouldContinue && !checkList.ContainsKey(asm.GetName().Name))
				{
					checkList[asm.GetName().Name] = asm.Location;
					AssemblyName[] dependentAssemblies = asm.GetReferencedAssemblies();
					for (int i = 0; i < dependentAssemblies.Length; i++)
						ScanDependencies(dependentAssemblies[i], dpnList);
				}
			}
		}

		/// <summary>
		/// Follows the same child-domain pattern as ExamineAssembly, but collects public class
		/// names instead of metadata.
		/// </summary>
		public static bool CollectAssemblyPublicTypes(string assemblyfile, string baseClassFullName, out string types)
		{
			Evidence evidence = null;
			AppDomain authDomain = null;
			types = string.Empty;
			Utilities proxy;

			const string domainName = "adxdeployment";
			string filename = Path.GetFullPath(assemblyfile);

			AppDomain runningDomain = null;
			try
			{
				AppDomainSetup info = new AppDomainSetup();

				info.ShadowCopyFiles = "false";
				info.ApplicationBase = Path.GetDirectoryName(assemblyfile);

				runningDomain = AppDomain.CurrentDomain;
				runningDomain.AssemblyResolve += AssemblyResolveEventHandler;

				authDomain = AppDomain.CreateDomain(domainName, evidence, info);
				if (authDomain == null)
					throw new ApplicationException("Unable to create an instance of the AppDomain class.");

				proxy = authDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(Utilities)).Location, typeof(Utilities).FullName) as Utilities;
				if (proxy != null)
				{
					Exception exception = proxy.GetAssemblyPublicClasses(filename, baseClassFullName, ref types);
					if (exception !=  null)
						throw exception;
				}
				else
					throw new ApplicationException("Unable to create proxy for the Registrator class.");
			}
			finally
			{
				if (runningDomain != null)
					runningDomain.AssemblyResolve -= AssemblyResolveEventHandler;
				if (authDomain != null)
					AppDomain.Unload(authDomain);
			}

			// Returns true only when at least one type name was collected.
			return !string.IsNullOrEmpty(types);
		}

		/// <summary>
		/// Runs inside the child domain and returns errors as a message-only Exception. Names are
		/// joined with ";".
		/// </summary>
		public Exception GetAssemblyPublicClasses(string assemblyfile, string baseClassFullName, ref string types)
		{
			Exception ex = null;
			System.Reflection.Assembly asm = null;
			try
			{
				asm = LoadFrom(assemblyfile);
				if (asm != null)
				{
					foreach (Type asmType in asm.GetTypes())
					{
						// IsPublic is false for nested types, so only top-level public classes are
						// listed. The filter compares the direct base type's full name through
						// CompareOBDELIXStrings.
						if (asmType.IsClass && asmType.IsPublic)
						{
							if (!string.IsNullOrEmpty(baseClassFullName))
							{
								if (asmType.BaseType != null && CompareOBDELIXStrings(asmType.BaseType.FullName, baseClassFullName))
								{
									if (!string.IsNullOrEmpty(types))	
										types = types + ";";
									types = types + asmType.FullName;
								}
							}
							else
							{
								if (!string.IsNullOrEmpty(types))	
									types = types + ";";
								types = types + asmType.FullName;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ex = new Exception(e.Message);
			}
			finally
			{
				asm = null;
			}
			return ex;
		}

		/// <summary>
		/// An ftpAnonimous value of 1 logs in as "anonymous"; any other value uses ftpUserName. An
		/// empty password becomes null.
		/// </summary>
		public static void FtpDownloadFile(string serverUri, string filePath, int ftpAnonimous, string ftpUserName, string ftpPassword)
		{
			WebClient request = new WebClient();
			request.Credentials = new NetworkCredential(ftpAnonimous == 1 ? "anonymous" : ftpUserName,
				string.IsNullOrEmpty(ftpPassword) ? null : ftpPassword);
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

			// The whole file is held in memory, then decoded with Encoding.Default, so SaveItem
			// gets a string rather than the raw bytes.
			byte[] arrayData = request.DownloadData(serverUri);

			string dataString = Encoding.Default.GetString(arrayData);
			SaveItem(filePath, dataString);
		}

		public static FtpWebRequest FtpGetRequest(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(serverUri);
			request.Credentials = credentials;
			// With KeepAlive off, the connection closes after this single request.
			request.KeepAlive = false;
			request.EnableSsl = false;
			// Only the value 1 selects passive mode; any other value uses active mode.
			request.UsePassive = ftpPassiveMode == 1;
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			return request;
		}

		/// <summary>
		/// Returns false on any failure. RenameTo is the new name on the server.
		/// </summary>
		public static bool FtpFileRename(string sourceUri, string newFileName, ICredentials credentials, int ftpPassiveMode)
		{
			FtpWebRequest request = FtpGetRequest(sourceUri, credentials, ftpPassiveMode);
			request.Credentials = credentials;
			request.Method = WebRequestMethods.Ftp.Rename;
			request.RenameTo = newFileName;
			try
			{
				FtpGetStringResponse(request);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Errors are ignored, so a directory that already exists or a refused request shows no
		/// failure.
		/// </summary>
		public static void FtpCreateDirectory(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			FtpWebRequest request = FtpGetRequest(serverUri, credentials, ftpPassiveMode);
			request.Credentials = credentials;
			request.Method = WebRequestMethods.Ftp.MakeDirectory;
			try
			{
				FtpGetStringResponse(request);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Checks existence with a file-size request. Any failure, connection and login errors
		/// included, returns false, so false does not prove the file is absent.
		/// </summary>
		public static bool FtpFileExists(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			FtpWebRequest request = FtpGetRequest(serverUri, credentials, ftpPassiveMode);
			request.Credentials = credentials;
			request.Method = WebRequestMethods.Ftp.GetFileSize;
			try
			{
				FtpGetStringResponse(request);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool FtpDeleteFile(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			// TrimEnd removes trailing whitespace from the URI before the request is built.
			FtpWebRequest request = FtpGetRequest(serverUri.TrimEnd(), credentials, ftpPassiveMode);
			request.Credentials = credentials;
			request.Method = WebRequestMethods.Ftp.DeleteFile;
			try
			{
				FtpGetStringResponse(request);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Existence is inferred from whether FtpGetDirectoryList returns a list. A null listing
		/// makes the result false.
		/// </summary>
		public static bool FtpDirectoryExists(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			if (FtpGetDirectoryList(serverUri, credentials, ftpPassiveMode) == null)
			{
				FtpWebRequest request = FtpGetRequest(serverUri, credentials, ftpPassiveMode);
				request.Credentials = credentials;
				request.Method = WebRequestMethods.Ftp.RemoveDirectory;
				request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
				try
				{
					FtpGetStringResponse(request);
				}
				catch (Exception)
				{
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// The reply is decoded with Encoding.Default and split on '\n', so entries can keep a
		/// trailing '\r' and a final newline leaves an empty last element. Any error returns null.
		/// </summary>
		public static string[] FtpGetDirectoryList(string serverUri, ICredentials credentials, int ftpPassiveMode)
		{
			string[] dirs = null;
			FtpWebRequest request = FtpGetRequest(serverUri, credentials, ftpPassiveMode);
			request.Method = WebRequestMethods.Ftp.ListDirectory;
			request.Credentials = credentials;
			try
			{
				FtpWebResponse response = (FtpWebResponse)request.GetResponse();
				StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.Default);
				string str = sr.ReadToEnd();
				dirs = str.Split('\n');
				response.Close();
			}
			catch (Exception)
			{
				return null;
			}
			return dirs;
		}

		/// <summary>
		/// A failed FTP status makes GetResponse throw, and that exception reaches the callers,
		/// which turn it into false or ignore it. Returns the reply body, which is empty for
		/// commands that send none.
		/// </summary>
		public static string FtpGetStringResponse(FtpWebRequest ftpRequest)
		{
			string result = "";
			using (FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse())
			{
				using (Stream datastream = response.GetResponseStream())
				{
					using (StreamReader sr = new StreamReader(datastream))
					{
						result = sr.ReadToEnd();
						sr.Close();
					}
					datastream.Close();
				}
				response.Close();
			}
			return result;
		}

		/// <summary>
		/// Header "Load" gives "Load. Detailed technical information follows &gt;&gt;", 47
		/// characters, so the rule line is 47 dashes. The rule appears both above and below the
		/// text from GetErrorText.
		/// </summary>
		public static string ExceptionToMore(string headerText, Exception objException)
		{
			StringBuilder message = new StringBuilder();
			string header = headerText + ". Detailed technical information follows >>";
			message.Append(header + Environment.NewLine);
			string line = string.Empty;
			for(int i=0; i < header.Length; i++)
				line += "-" ;
			message.Append(line + Environment.NewLine);
			message.Append(OBDELIXExceptionManager.GetErrorText(objException));
			message.Append(line + Environment.NewLine);
			return message.ToString();
		}

		/// <summary>
		/// With an exception, the formatted report goes to the console or to Trace. With a null
		/// exception, only a non-empty source is written.
		/// </summary>
		public static void ReportError(string source, Exception e, bool outToConsole)
		{
			if (e !=  null)
			{
				string s = ExceptionToMore(source, e);
				if (!string.IsNullOrEmpty(s))
				{
					if (outToConsole)
						Console.WriteLine(s);
					else
						Trace.WriteLine(s);
				}
			}
			else if (!string.IsNullOrEmpty(source))
            {
				if (outToConsole)
					Console.WriteLine(source);
				else
					Trace.WriteLine(source);
			}
		}

		/// <summary>
		/// Drops the revision, so 4.0.30319.42000 becomes "4.0.30319.0".
		/// </summary>
		public static string GetClrVersion()
		{
			Version clr = Environment.Version;
			clr = new Version(clr.Major, clr.Minor, clr.Build, 0);
			return clr.ToString();
		}

		public static int GetClrMajorVersion()
		{
			return Environment.Version.Major;
		}

		/// <summary>
		/// Probes the adxloader* files in the folder of the module's assembly, found through its
		/// CodeBase. A null module or a missing folder gives false.
		/// </summary>
		public static bool IsLoaderLocked(object module)
		{
			if (module == null)
				return false;

			try
			{
				bool isLocked;
				FileStream stream = null;
				FileInfo file = null;

				string obrovikLoaderPath = Path.GetDirectoryName(GetLocalPathFromCodeBase(module.GetType().Assembly.CodeBase));
				if (!Directory.Exists(obrovikLoaderPath)) return false;

				// Each file is opened for exclusive read and write. An IOException on any one of
				// them returns true. A read-only flag is cleared first so the open can work, then
				// restored in finally. Other errors, such as denied access, reach the outer catch
				// and also give true.
				string[] files = Directory.GetFiles(obrovikLoaderPath, "adxloader*");
				foreach (string fileName in files)
				{
					isLocked = false;
					file = new FileInfo(fileName);
					try
					{
						if (file.IsReadOnly)
						{
							file.IsReadOnly = false;
							isLocked = true;
						}
						stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
					}
					catch (IOException)
					{
						// the file is unavailable
						return true;
					}
					finally
					{
						if (isLocked)
							file.IsReadOnly = true;
						if (stream != null)
							stream.Close();
					}
				}
			}
			catch (Exception)
			{
				return true;
			}
			return false;
		}
        /// <summary>
        /// Runs the same probe on a given folder. A missing folder, or one with no adxloader*
        /// files, gives false.
        /// </summary>
        public static bool IsLoaderLocked(string loaderDir)
		{
            if (!Directory.Exists(loaderDir)) return false;
            try
            {
                bool isLocked;
                FileStream stream = null;
                FileInfo file = null;

                string[] files = Directory.GetFiles(loaderDir, "adxloader*");
                foreach (string fileName in files)
                {
                    isLocked = false;
                    file = new FileInfo(fileName);
                    try
                    {
                        if (file.IsReadOnly)
                        {
                            file.IsReadOnly = false;
                            isLocked = true;
                        }
                        stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException)
                    {
                        // the file is unavailable
                        return true;
                    }
                    finally
                    {
                        if (isLocked)
                            file.IsReadOnly = true;
                        if (stream != null)
                            stream.Close();
                    }
                }
            }
            catch (Exception)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Runs the same exclusive-open probe on one file. A missing file gives false, an
		/// IOException gives true, and any other error also gives true.
		/// </summary>
		public static bool IsFileLocked(string filePath)
		{
			if (!File.Exists(filePath)) return false;
			try
			{
				bool isLocked;
				FileStream stream = null;
				FileInfo file = null;

				isLocked = false;
				file = new FileInfo(filePath);
				try
				{
					if (file.IsReadOnly)
					{
						file.IsReadOnly = false;
						isLocked = true;
					}
					stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					// the file is unavailable
					return true;
				}
				finally
				{
					if (isLocked)
						file.IsReadOnly = true;
					if (stream != null)
						stream.Close();
				}
			}
			catch (Exception)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Catches only FormatException. Other exceptions from the Guid constructor, such as
		/// ArgumentNullException for a null string, reach the caller.
		/// </summary>
		public static bool TryParseGuid(string guidString, out Guid guid)
		{
			guid = Guid.Empty;
			try
			{
				guid = new Guid(guidString);
				return true;
			}
			catch (FormatException)
			{
				guid = Guid.Empty;
				return false;
			}
		}
	}
}
