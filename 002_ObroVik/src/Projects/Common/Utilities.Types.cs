using System;
using System.ComponentModel;

namespace ObroVik.Projects.Common
{
	/// <summary>
	/// The nested types of Utilities, its shared instance and its Dispose.
	/// </summary>
	internal partial class Utilities : MarshalByRefObject, IDisposable
	{
		private static Utilities instance;

		/// <summary>
		/// The shared instance that does the COM registration (RegisterAssembly, RegisterType ...).
		/// </summary>
		public static Utilities Instance
		{
			get
			{
				if (instance == null)
					instance = new Utilities();
				return instance;
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Where a publish location points (Utilities.ParseTargetLocation).
		/// </summary>
		public enum PublishType
		{
			Unknown,
			Local,
			Ftp,
			Server,
			WebSite
		}

		/// <summary>
		/// A registered primary interop assembly: its type library version, its full assembly name
		/// and the path of its type library.
		/// </summary>
		public struct PIAInfo
		{
			public int Major;
			public int Minor;
			public string PiaFullName;
			public string TlbFullPath;
		}

		/// <summary>
		/// A file version read from a version resource.
		/// </summary>
		public struct FileVersionInfo
		{
			public int Major;
			public int Minor;
			public int Build;
			public int Revision;
		}

		/// <summary>
		/// The Windows Installer return codes the MSI calls give.
		/// </summary>
		public enum MsiError : uint
		{
			ERROR_SUCCESS = 0,
			ERROR_INVALID_HANDLE = 6,
			ERROR_INVALID_PARAMETER = 87,
			ERROR_MORE_DATA = 234,
			ERROR_NO_MORE_ITEMS = 259,
			ERROR_INSTALL_FAILURE = 1603,
			ERROR_UNKNOWN_PRODUCT = 1605,
			ERROR_UNKNOWN_PROPERTY = 1608,
			ERROR_BAD_CONFIGURATION = 1610,
			ERROR_FUNCTION_FAILED = 1627,
			ERROR_ACCESS_DENIED = 5
		}

		/// <summary>
		/// One update described in a version-info XML (Utilities.CheckForUpdates).
		/// </summary>
		public struct CTVersionInfo
		{
			public static readonly CTVersionInfo Empty = new CTVersionInfo();

			public string Version;
			public string Language;
			public string UpdateType;
			public string InstallationUrl;
			public string ProductCode;
			public string MSIComponent;
			public string SupportedLanguages;
			public string Edition;
			public string Scope;
			public string Content;
		}

		/// <summary>
		/// A property descriptor with its own attributes that reads and writes through the
		/// descriptor it was made from.
		/// </summary>
		public partial class OBDELIXChainedPropertyDescriptor : PropertyDescriptor
		{
			public override bool CanResetValue(object component)
			{
				return parent.CanResetValue(component);
			}

			public override Type ComponentType
			{
				get { return parent.ComponentType; }
			}

			public override object GetValue(object component)
			{
				return parent.GetValue(component);
			}

			public override bool IsReadOnly
			{
				get { return parent.IsReadOnly; }
			}

			public override Type PropertyType
			{
				get { return parent.PropertyType; }
			}

			public override void ResetValue(object component)
			{
				parent.ResetValue(component);
			}

			public override void SetValue(object component, object value)
			{
				parent.SetValue(component, value);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return parent.ShouldSerializeValue(component);
			}
		}
	}
}
