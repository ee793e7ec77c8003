/*
 * Adds helpers and event handlers to the publication form. FileChecker creates a separate
 * AppDomain, hosts an AddinDomainAdapter there and asks it whether a file loads as a .NET
 * assembly; call Initialize, then Run as often as needed, then Unload. OpenCertStore filters a
 * CurrentUser certificate store for signing candidates, lets the user pick one and returns an
 * "Issued To: ...; Expiration Date: ..." description. The SHA1/SHA256 and edition handlers keep
 * their controls consistent, using the form flags lockSHASelectors and lockEditionUpdate to ignore
 * the change events they raise themselves. The updating flag stops events raised while the form is
 * filled from setting certDataChanged or preferencesChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.Hosting;
using System.Reflection.Emit;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Policy;

namespace ObroVik.Projects.Common 
{
    public partial class WebPublicationForm : System.Windows.Forms.Form, IApplicationContext
	{
		#region FileChecker
		/// <summary>
		/// Derives from MarshalByRefObject so that an instance created in another AppDomain is
		/// reached through a proxy, and the assembly loads it performs happen in that domain rather
		/// than the caller's.
		/// </summary>
		internal class AddinDomainAdapter : MarshalByRefObject
		{
			#region win32
			[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
			private static extern IntPtr LoadLibraryEx([MarshalAs(UnmanagedType.LPWStr)] string strFileName, IntPtr hFile, int ulFlags);

			[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
			public static extern bool FreeLibrary(IntPtr hModule);
			#endregion win32

			public AddinDomainAdapter()
			{
			}
			
			/// <summary>
			/// Tries a reflection-only load and returns otDotNetAssembly if it succeeds. Any
			/// exception, such as a missing file or a file that is not a managed assembly, is
			/// swallowed and leaves otNotDefined, so callers always get a code instead of an error.
			/// </summary>
			public int GetFileType(string filePath)
			{
				int result = (int)FileTypes.otNotDefined;
				try
				{
					// Reflection-only loading reads metadata without running code from the file,
					// and the loaded assembly stays in this domain until the whole domain is
					// unloaded.
					Assembly asm = Assembly.ReflectionOnlyLoadFrom(filePath);
					if (asm != null)
						result = (int)FileTypes.otDotNetAssembly;
				}
				catch
				{
				}
			
			return result;	
			}
		}
		
		/// <summary>
		/// Owns a separate AppDomain for probing files, so the assemblies loaded for inspection are
		/// discarded together with that domain.
		/// </summary>
		internal class FileChecker
		{
			/// <summary>
			/// Created by Initialize and unloaded by Unload; it stays null if Initialize was never
			/// called.
			/// </summary>
			private AppDomain newDomain = null;
			/// <summary>
			/// Proxy to the adapter that lives in newDomain; while it is null, Run returns
			/// otNotDefined without probing anything.
			/// </summary>
			private AddinDomainAdapter po = null;
			/// <summary>
			/// Remembered so that Unload detaches the AssemblyResolve handler from the same domain
			/// it was attached to.
			/// </summary>
			private AppDomain currentDomain = null;
			
			/// <summary>
			/// Creates a new AppDomain and loads AddinDomainAdapter into it
			/// </summary>
			/// <param name="dirPath">Base directory for the new AppDomain</param>
			public void Initialize(string dirPath)
			{
				// A fresh GUID gives each Initialize call a distinct domain name.
				string adName ="OBDELIXLauncher: " + Guid.NewGuid().ToString();

				AppDomainSetup setup = new AppDomainSetup();
				// ShadowCopyFiles is a string property, and "false" makes the domain load files
				// from dirPath directly instead of from a shadow-copy cache.
				setup.ShadowCopyFiles = "false";
				setup.ApplicationBase = dirPath;
				
				currentDomain = AppDomain.CurrentDomain;
				// Attached before the domain and the proxy are created, so any assembly lookup
				// that fails in the current domain from this point on is answered by
				// AssemblyResolveEventHandler.
				currentDomain.AssemblyResolve +=new ResolveEventHandler(AssemblyResolveEventHandler);

				newDomain = AppDomain.CreateDomain(adName, null, setup);
				if (newDomain == null)
					throw (new ApplicationException("Unable to create an instance of the AppDomain class."));
				
				// Loads the assembly that contains AddinDomainAdapter into the new domain by file
				// path and creates the adapter there. The "as" cast yields null rather than
				// throwing when the unwrapped object is not an AddinDomainAdapter, which the check
				// below turns into an exception.
				po = newDomain.CreateInstanceFromAndUnwrap(Assembly.GetAssembly(typeof(AddinDomainAdapter)).Location, typeof(AddinDomainAdapter).FullName) as AddinDomainAdapter; 
				if (po == null)
					throw (new ApplicationException("Unable to create proxy for the OBDELIXPrimaryOutput class."));
			}

			/// <summary>
			/// Unloads the AppDomain
			/// </summary>
			public void Unload()
			{
				// Removing a newly built delegate works because delegates to the same static
				// method compare equal.
				if (currentDomain != null)
					currentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveEventHandler);

				// Unloading the domain also drops every assembly that Run probed inside it.
				if(newDomain != null)
					AppDomain.Unload(newDomain);
				
			}
			/// <summary>
			/// Gets a module type from its path
			/// </summary>
			/// <param name="filePath">Module path</param>
			/// <returns>0 - undefined; 1 - .NET</returns>
			public int Run(string filePath)
			{
				// The call crosses the domain boundary through the proxy: the path string goes
				// across and the int result comes back.
				if(po != null)
					return po.GetFileType(filePath);
				else
					return (int)FileTypes.otNotDefined;
			}

			/// <summary>
			/// Ignores the requested name and returns the assembly containing FileChecker for every
			/// lookup that reaches it.
			/// </summary>
			public static Assembly AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
			{
				return typeof(FileChecker).Assembly; 
			}

		}
		#endregion FileChecker 
        #region WorkerThread
		/// <summary>
		/// Wraps a raw window handle as an IWin32Window, the owner type that WinForms dialogs
		/// accept.
		/// </summary>
		private class MainWindow : IWin32Window
        {
            private IntPtr handle = IntPtr.Zero;

            public MainWindow(IntPtr handle)
            {
                this.handle = handle;
            }

            #region IWin32Window Members

            public IntPtr Handle
            {
            	get{ return handle; }
            }
            #endregion 
        }

        /// <summary>
        /// Groups the inputs of one publishing run so they can be passed around as a single value.
        /// </summary>
        private struct WorkerParams
        {
            public Utilities.PublishType publishType;
            public string publishPath;
            public string publishingLocation;
            public string tempDir;
        }

        /// <summary>
        /// Bundles the ClickOnce inputs into one value: the file list DataSet, several ways of
        /// naming the signing certificate, the hash algorithm choices and text settings for the
        /// manifests.
        /// </summary>
        private struct ClickOnceWorkerParams
        {
            public DataSet dsFiles;

            public string clickonceUrlText;
            public string clickonceCertPwdText;
            public string clickonceCertFileText;
            public string clickonceCertHash;
			public X509Certificate2 clickonceCertObject;
            public string clickonceCertStoreName;
            
            public bool sha1;
            public bool sha256;
			public string timestampUri;
            public string timestampSHA256Uri;
			public string processor;
            public string permissions;
            public string clickonceMinVerText;
            public string culture;
            public string icon;
            public bool supportSHA256;
            public string vsVersion;
       }
        #endregion
		
        #region Browse Connection dialog
        /// <summary>
        /// COM interface imported by GUID as an IUnknown-based interface. The order of its methods
        /// and their marshalling attributes define the call layout, so members must not be
        /// reordered or changed.
        /// </summary>
        [ComImport, Guid("97BC5939-9B70-4fc3-B1A5-0C5992333032"), 
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFTPConnectionInfo
        {
            void GetFtpConnectionInfo(
                [MarshalAs(UnmanagedType.BStr)] out string pbstrUsername, 
                [MarshalAs(UnmanagedType.BStr)] out string pbstrPassword,
                [MarshalAs(UnmanagedType.I4)] out int pfUseAnonymous, 
                [MarshalAs(UnmanagedType.I4)] out int pfPassive);
        }
        /// <summary>
        /// Values passed as dwFlags to WebConnectionDlg. All is zero, so it sets no bits.
        /// </summary>
        internal enum BrowseFlags
        {
            NoFtp = 0x8,
            UncOnly = 0x1C,
            WebOnly = 0xA,
            All = 0x0,
        }

        [ComImport, Guid("E4A1263A-11CF-4c5f-B3D5-E41AFA0ADE59"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IVsWebConnectionDlgSvc
        {
            /// <summary>
            /// Results come back only through out parameters: the flags are marshalled as 32-bit
            /// integers rather than bool, and the connection info arrives as a raw IUnknown object.
            /// </summary>
            void WebConnectionDlg([In] [MarshalAs(UnmanagedType.U4)] uint dwFlags,
                                  [MarshalAs(UnmanagedType.BStr)] out string pbstrUrl,
                                  [MarshalAs(UnmanagedType.I4)] out int pfUseFrontpageForLocalUrl,
                                  [MarshalAs(UnmanagedType.IUnknown)] out System.Object ppunkConnectionInfo,
                                  [MarshalAs(UnmanagedType.I4)] out int pfCanceled);
        }

        #endregion // Browse Connection dialog

        /// <summary>
        /// Explicit values fix the integer each unit converts to and from.
        /// </summary>
        private enum CheckUpdatesIntervalUnits
        {
            Minutes = 0,
            Hours = 1,
            Days = 2,
        }

        /// <summary>
        /// The numbering differs from CheckUpdatesIntervalUnits (here Hours is 0, there it is 1),
        /// so integer values of the two enums cannot be exchanged.
        /// </summary>
        private enum RemindUpdatesIntervalUnits
        {
            Hours = 0,
            Days = 1,
            Weeks = 2,
        }

        private enum UpdaterWindowPositions
        {
            ScreenCenter = 0,
            SystemTray = 1,
        }

        #region ClickOnce publishing
        /// <summary>
        /// Shows a picker of signing-capable certificates from a CurrentUser store and returns a
        /// description of the chosen one. If the store holds no candidates or the user cancels, the
        /// incoming description is returned unchanged.
        /// </summary>
        private string OpenCertStore(string currentCertDescription)
        {
			string result = currentCertDescription;
			
			// The search starts in My. A description that names a certificate switches to the
			// store where GetCertificateByDescription found it, or to Root when it returns null.
			StoreName defAS = StoreName.My;
			
			if (!string.IsNullOrEmpty(result))
			{
	        	// Only text in the "Issued To:" or "Issued By:" form is looked up; any other text
	        	// keeps the My store.
	        	if (result.IndexOf("Issued To:", StringComparison.OrdinalIgnoreCase) != -1 ||
	        	    result.IndexOf("Issued By:", StringComparison.OrdinalIgnoreCase) != -1)
	        	{
	        		StoreName asName;
	        		X509Certificate2 cert = GetCertificateByDescription(result, out asName);
	        		if (cert != null)
	        			defAS  = asName;
	        		else
	        			defAS = StoreName.Root;
	        	}
			}
			
			X509Store store = null;
			X509Certificate2 selectedCert;
        	X509Certificate2Collection col = new X509Certificate2Collection();

        	try
        	{
        		store = new X509Store(defAS, StoreLocation.CurrentUser);
        		// OpenExistingOnly makes Open throw instead of creating a missing store. That
        		// exception leaves the method, and finally still closes the store object.
        		store.Open(OpenFlags.OpenExistingOnly);
        		
        		var  certEnumerator = store.Certificates.GetEnumerator();
        		while (certEnumerator.MoveNext())
        		{
        			X509Certificate2 cert = certEnumerator.Current;
        			// A certificate with no extensions is offered as is; one with extensions is
        			// offered only if at least one of them qualifies.
        			bool addCert = true;
        			
        			if (cert.Extensions.Count > 0)
        			{
        				addCert = false;
        				var extEnumerator = cert.Extensions.GetEnumerator();
        				while (extEnumerator.MoveNext())
        				{
        					X509Extension ext = extEnumerator.Current;
        					// A key usage extension qualifies when it includes DigitalSignature.
        					if (ext is X509KeyUsageExtension)
        					{
        						if (((ext as X509KeyUsageExtension).KeyUsages & X509KeyUsageFlags.DigitalSignature) > 0)
        							addCert = true;
        					}
        					else if (ext is X509EnhancedKeyUsageExtension)
        					{
        						var oidEnumerator = (ext as X509EnhancedKeyUsageExtension).EnhancedKeyUsages.GetEnumerator();
        						while(oidEnumerator.MoveNext())
        						{
        							Oid oid = oidEnumerator.Current;
        							 // An enhanced key usage qualifies when any of its OIDs is
        							 // Code Signing, matched either by friendly name or by the
        							 // dotted value.
        							 if (oid.FriendlyName == "Code Signing" || oid.Value == "1.3.6.1.5.5.7.3.3") 
        							 	addCert = true;
        						}
        					}
        					else
        						if (ext.Oid.FriendlyName == "Authority Key Identifier")
									addCert = true;

        					// An extension whose OID friendly name is Authority Key Identifier
        					// also qualifies on its own. The scan stops at the first qualifying
        					// extension, so later extensions cannot undo the acceptance.
        					if (addCert)
        						break;
        				}
        			}
        			if (addCert)
        				col.Add(cert);
        		}
        		
        		if (col.Count > 0)
        		{ 
        			// The dialog is owned by this form's handle. SingleSelection means the
        			// returned collection holds one certificate, or none when the user cancels.
        			X509Certificate2Collection fcol = X509Certificate2UI.SelectFromCollection(col, "Windows Security", "Select a certificate to sign your ClickOnce manifests",  X509SelectionFlag.SingleSelection, this.Handle);
        			if (fcol.Count > 0)
        			{
        				var colEnumerator = fcol.GetEnumerator();
        				colEnumerator.MoveNext();
        				selectedCert = colEnumerator.Current;
        				
						bool gotCN = false;
						// The display name is taken from FriendlyName first, then the subject
						// distinguished name, then Subject.
						string selCertFriendlyName = selectedCert.FriendlyName;

						if (string.IsNullOrEmpty(selCertFriendlyName))
							if (selectedCert.SubjectName != null)
								selCertFriendlyName = selectedCert.SubjectName.Name;
						if (string.IsNullOrEmpty(selCertFriendlyName))
							selCertFriendlyName = selectedCert.Subject;
						
						if (!string.IsNullOrEmpty(selCertFriendlyName))
						{
							// A double quote means some value in the name is quoted and may
							// contain commas, so the name is split with SmartSplit instead of
							// string.Split.
							gotCN = selCertFriendlyName.IndexOf("\"") >= 0;
							string[] dnParts;
							if (gotCN)
							{
								dnParts = SmartSplit(selCertFriendlyName, ',');
							}
							else
								dnParts = selCertFriendlyName.Split(new char[] {','});
							
							if (dnParts.Length > 0)
							{
								string s;
								// The first part starting with "CN=" supplies the name. For
								// example, "CN=Example Signer, O=Example" gives "Example Signer".
								// If no part starts with "CN=", the whole name is kept.
								foreach (string subject in dnParts)
								{
				                    s = subject.Trim();
				                    if (s.StartsWith("CN="))
				                    {
				                        selCertFriendlyName = s.Replace("CN=", string.Empty).Trim();
				                        break;
				                    }
								}
							}
						}
						// Quotes are removed only when the name contained them, and only after the
						// CN part has been picked.
						if (gotCN)
							selCertFriendlyName = selCertFriendlyName.Replace("\"", string.Empty);
        				// Produces the "Issued To:" form recognised at the top of this method, so
        				// the next call can look the certificate up again and start in its store.
        				result = string.Format("Issued To: {0}; Expiration Date: {1}", selCertFriendlyName, selectedCert.GetExpirationDateString());
        			}
        		}
	        }
			finally
			{
	        	if (store != null)
	        		store.Close();
			}
        	return result;
        }

        private void clickonceOpenCertStoreButton_Click(object sender, System.EventArgs e)
        {
			// The text box is both input and output: its current text chooses the starting store
			// and is then replaced by the returned description.
			clickonceCertFileText.Text = OpenCertStore(clickonceCertFileText.Text);
        }
        #endregion
		private void msiCertStoreButton_Click(object sender, System.EventArgs e)
		{
			MsiOpenCertStore();
		}

		private void msiCustomActionButton_Click(object sender, System.EventArgs e)
		{
			MsiOpenCustomAction();
		}
		
		private void timestampText_TextChanged(object sender, System.EventArgs e)
		{
			// Changes made while the form is being filled are not counted as certificate edits.
			if (!updating)
				certDataChanged = true;
		}
		
		/// <summary>
		/// Rules for the ClickOnce hash boxes: checking SHA1 clears SHA256 when sha256Enabled is
		/// set and appendCertEnabled is not. An uncheck of SHA1 is reverted unless SHA256 is
		/// allowed, appending is on and SHA256 is checked. For example, with sha256Enabled true and
		/// appendCertEnabled false, the user switches algorithms by checking the other box, not by
		/// unchecking this one.
		/// </summary>
		private void clickonceSHA1_CheckedChanged(object sender, System.EventArgs e)
        {
        	if (!lockSHASelectors)
        	{
        		bool setData = true;
        		lockSHASelectors = true;
        		if (clickonceSHA1.Checked)
        		{
        			if (sha256Enabled)
        				if (!appendCertEnabled)
	        				if (clickonceSHA256.Checked)
	        					clickonceSHA256.Checked = false;
        		}
        		else if (sha256Enabled)
        		{
			  			if (!appendCertEnabled || !clickonceSHA256.Checked)
				        	{
	        					clickonceSHA1.Checked = true;
	        					// A reverted uncheck is not a real change, so certDataChanged is
	        					// left alone.
	        					setData = false;
			  				}
        		}
		   		else
		   			{
			        			clickonceSHA1.Checked = true;
			        			setData = false;
		   			}
        		if (setData)
	   				certDataChanged = true;
   				
        		lockSHASelectors = false;
        	}
        }
		/// <summary>
		/// Mirror of the SHA1 handler, except that checking SHA256 clears SHA1 whenever
		/// appendCertEnabled is off, and when sha256Enabled is false an uncheck of SHA256 is kept
		/// and counted as a change.
		/// </summary>
		private void clickonceSHA256_CheckedChanged(object sender, System.EventArgs e)
        {
        	if (!lockSHASelectors)
        	{
        		bool setData = true;
        		
        		lockSHASelectors = true;
        		
			  		if (clickonceSHA256.Checked)
			  		{
			  			if (!appendCertEnabled)
	        					if (clickonceSHA1.Checked)
	        						clickonceSHA1.Checked = false;
			  		}
			  		else if (sha256Enabled)
			  			if (!appendCertEnabled || !clickonceSHA1.Checked)
				        	{
	        					clickonceSHA256.Checked = true;
	        					setData = false;
			  				} 
   				if (setData)
   					certDataChanged = true;
   				
        		lockSHASelectors = false;
        	}
        }

		/// <summary>
		/// Applies the ClickOnce SHA1 rules to the MSI boxes and shares the same lockSHASelectors
		/// flag, but never sets certDataChanged.
		/// </summary>
		private void msiSHA1_CheckedChanged(object sender, System.EventArgs e)
        {
        	if (!lockSHASelectors)
        	{
        		lockSHASelectors = true;
        		
       				if (msiSHA1.Checked)
       			{
       				if (sha256Enabled)
       					if (!appendCertEnabled)
	        					if (msiSHA256.Checked)
	        						msiSHA256.Checked = false;
        		}
        		else if (sha256Enabled)
        		{
			  			if (!appendCertEnabled || !msiSHA256.Checked)
				        	msiSHA1.Checked = true;
        		}
			  	else
		   			msiSHA1.Checked = true;		  										
   				
        		lockSHASelectors = false;
        	}
        }
		/// <summary>
		/// MSI counterpart of the ClickOnce SHA256 handler; it also leaves certDataChanged
		/// untouched.
		/// </summary>
		private void msiSHA256_CheckedChanged(object sender, System.EventArgs e)
        {
        	if (!lockSHASelectors)
        	{
        		lockSHASelectors = true;
        		
			  	if (msiSHA256.Checked)
			  	{
			  		if (!appendCertEnabled)
	        					if (msiSHA1.Checked)
	        						msiSHA1.Checked = false;
			  	            		
			  	}
			  	else if (sha256Enabled)
			  		if (!appendCertEnabled || !msiSHA1.Checked)
			  		{
			        	msiSHA256.Checked = true;
			  		}
			  	
        		lockSHASelectors = false;
        	}
        }

		private void msiMyPrerequisitesButton_Click(object sender, System.EventArgs e)
		{
			MsiOpenMyPrerequisites();
		}
		
		/// <summary>
		/// Mutable set of publication preferences whose constructor assigns a starting value to
		/// each field it sets.
		/// </summary>
		private class PreferencesData
		{
			public PreferencesData()
			{
				showInstallUI = false;
				showUninstallUI = false;
				webPage = string.Empty;
				showDownloaderWindow = false;
				showRunningApplicationsWarning = true;
				showRunningApplicationsDialogButtons = SRAButton_YesOnCancel;
				sign = false;
				multiLangSetup = false;
				supportedEditions = "";
				generatePublisherConfig = false;
				publisherConfigsDir = string.Empty;
				separatePublisherConfigDirs = true;
				
				enableHashChecking = true;

				downloaderTitle = string.Empty;
				downloaderProgressText = string.Empty;
				downloaderErrorMessage = string.Empty;
				downloaderErrorUrl = string.Empty;

				additionalURLs = string.Empty;
				supportedAdditionalURLs = string.Empty;
				
				enableDynamicURL = false;
				dynamicURLPrefix = string.Empty;
				dynamicURLSuffix = string.Empty;
				dynamicURLPath = string.Empty;
				dynamicURLPeriod = "month";
				
				enableVersion = true;
				removePrevVersions = true;
				deployExtension = true;

				auEnable = false;
				auAllowExit = false;
				auShowAppIcon = true;
				auShowInTaskBar = false;
				auShowSkipVersion = true;
				auUseDoubleClick4NotifyIcon = false; 
				auAllowNotifications = true;
				auAlwaysShowTrayIcon = false;
				auCheckWhenHostRun = true;
				auCheckUnloadUpdater = false;
				auCheckWhenHostClose = false;
				auRunOnWindowsStart = true;
				auCheckEvery = false;
				// Defaults: when auCheckEvery is turned on, updates are checked every 1 hour, and
				// reminders come after 1 day.
				auNumCheckEvery = 1;
				auSelectorCheckEvery = CheckUpdatesIntervalUnits.Hours;
				auNumRemindMe = 1;
				auSelectorNumRemindMe = RemindUpdatesIntervalUnits.Days;
				auNumRunningHostInterval = 5;
				auNumNewVersionInterval = 10;
				auSelectorWindowPos = UpdaterWindowPositions.SystemTray;
				generateUpdaterLog = true;
				updaterLogDir = string.Empty;
				updaterAutoDownload = true;
				auSilentUpdateMode = false;
				auWriteToSysLog = true;
				auQuietUpdateMode = false;
				auShowUpdateComplete = false;
			}
			
			public bool showInstallUI;
			public bool showUninstallUI;
			public string webPage;
			public bool showDownloaderWindow;
			public bool showRunningApplicationsWarning;
			public string showRunningApplicationsDialogButtons;
			public bool sign;
			public bool multiLangSetup;
			public string supportedEditions;
			public bool generatePublisherConfig;
			public string publisherConfigsDir;
			public bool separatePublisherConfigDirs;
			public bool enableHashChecking;
			public bool enableDeployExtension;
			public string downloaderTitle;
			public string downloaderProgressText;
			public string downloaderErrorMessage;
			public string downloaderErrorUrl;
			public string additionalURLs;
			public string supportedAdditionalURLs;
			public bool enableDynamicURL;
			public string dynamicURLPrefix;
			public string dynamicURLSuffix;
			public string dynamicURLPath;
			public string dynamicURLPeriod;
			public bool enableVersion;
			public bool removePrevVersions;
			public bool deployExtension;
			public bool auEnable;
			public bool auAllowExit;
			public bool auShowAppIcon;
			public bool auShowInTaskBar;
			public bool auShowSkipVersion;
			public bool auUseDoubleClick4NotifyIcon; 
			public bool auAllowNotifications;
			public bool auAlwaysShowTrayIcon;
			public bool auCheckWhenHostRun;
			public bool auCheckUnloadUpdater;
			public bool auCheckWhenHostClose;
			public bool auCheckEvery;
			public int auNumCheckEvery;
			public CheckUpdatesIntervalUnits auSelectorCheckEvery;
			public bool auRunOnWindowsStart;
			public int auNumRemindMe;
			public RemindUpdatesIntervalUnits auSelectorNumRemindMe;
			public int auNumRunningHostInterval;
			public int auNumNewVersionInterval;
			public UpdaterWindowPositions auSelectorWindowPos;
			public bool generateUpdaterLog;
			public string updaterLogDir;
			public bool updaterAutoDownload;
			public bool auSilentUpdateMode;
			public bool auWriteToSysLog;
			public bool auQuietUpdateMode;
			public bool auShowUpdateComplete;
		}
		
		/// <summary>
		/// Remembers the last real selection so SelectionChangeCommitted can restore it after a
		/// "&lt;...&gt;" command entry is picked. It is ignored while that handler is changing the
		/// selection itself.
		/// </summary>
		private void msiEditionCmb_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (!lockEditionUpdate)
				if (editionSelectedIndex != msiEditionCmb.SelectedIndex)
					editionSelectedIndex = msiEditionCmb.SelectedIndex;
		}
		/// <summary>
		/// The last two items are the "&lt;New...&gt;" and "&lt;Edit...&gt;" commands. Picking one
		/// runs a dialog and then restores the previous selection, while picking a real edition
		/// swaps the old edition for the new one in the comma-separated supportedEditions list.
		/// </summary>
		private void msiEditionCmb_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			lockEditionUpdate = true;
			if (msiEditionCmb.Text.StartsWith("<"))
			{
				string menuItem = (string)msiEditionCmb.SelectedItem;
				// Restores the previous edition before the dialogs run, so a command entry never
				// stays selected.
				msiEditionCmb.SelectedIndex = editionSelectedIndex;
				// The commands run only while the list is dropped down; a command picked some
				// other way is just undone.
				if (msiEditionCmb.DroppedDown)
				{
					switch (menuItem)
					{
						case "<New...>":
							using (var f = new AddNewEditionForm())
							{
								if (f.ShowDialog(this) == DialogResult.OK)
									if (msiEditionCmb.FindStringExact(f.EditionName) == -1)
										if (msiEditionCmb.Items.Count >= 2)
											msiEditionCmb.Items.Insert(msiEditionCmb.Items.Count - 2, f.EditionName);
								// If nothing is selected and at least one real edition exists, the
								// first edition is selected.
								if (msiEditionCmb.SelectedIndex == -1)
									if (msiEditionCmb.Items.Count > 2)
										msiEditionCmb.SelectedIndex = 0;
							}
							break;

						case "<Edit...>":
							using (var f = new EditEditionsForm())
							{
								// Only real editions, not the "<...>" command entries, are sent to
								// the edit dialog.
								foreach(string s in msiEditionCmb.Items)
									if (!s.StartsWith("<"))
										f.View.Items.Add(s);
								
								string currentEdition = msiEditionCmb.Text;
								
								f.SetCurrentEditionName(currentEdition);
								
								f.ShowDialog(this);
		
								// The combo box is rebuilt only when the dialog reports changes,
								// and the two command entries are appended last again.
								if (f.IsDirty)
								{
									msiEditionCmb.Items.Clear();
									if (f.View.Items.Count > 0)
									{
										foreach (ListViewItem item in f.View.Items)
											msiEditionCmb.Items.Add(item.Text);
									}
									msiEditionCmb.Items.Add("<New...>");
									msiEditionCmb.Items.Add("<Edit...>");
									if (!string.IsNullOrEmpty(f.CurrentEditionName))
										msiEditionCmb.SelectedItem = f.CurrentEditionName;
									else
									{
										if (msiEditionCmb.Items.Count > 2)
											msiEditionCmb.SelectedIndex = 0;
										else
											msiEditionCmb.SelectedIndex = -1;
									}
									// Keeps the remembered index in step with the rebuilt list;
									// lockEditionUpdate stops the index handler from running
									// during the rebuild.
									editionSelectedIndex = msiEditionCmb.SelectedIndex;
									if (!string.IsNullOrEmpty(msiPreferences.supportedEditions))
									{
										if (msiEditionCmb.SelectedIndex == -1)
											msiPreferences.supportedEditions = string.Empty;
										else
										{
											bool editionsUpdated = false;
											List<int> deleted = new List<int>();
											// Names in supportedEditions that are no longer in the
											// combo box are dropped. For example, "A,B,C" with B
											// deleted becomes "A,C", and the current edition is
											// then added if it is missing.
											List<string> sl = new List<string>(msiPreferences.supportedEditions.Split(new char[] {','}));
											for(int i=0; i < sl.Count; i++)
											{
												if(msiEditionCmb.FindStringExact(sl[i]) == -1)
													deleted.Add(i);
											}
											if (deleted.Count > 0)
											{
												editionsUpdated = true;
												// Indices are removed from the highest down, so
												// earlier removals don't shift the indices still
												// waiting to be removed.
												for (int j = deleted.Count - 1; j >= 0; j--)
													sl.RemoveAt(deleted[j]);
											    if (!sl.Contains(msiEditionCmb.Text))
											        sl.Add(msiEditionCmb.Text);
											}
												if (editionsUpdated)
											{
												msiPreferences.supportedEditions = string.Empty;
												// Rejoins the list with commas and no spaces, the
												// same form that Split reads back.
												foreach (string s in sl)
												{
													if (msiPreferences.supportedEditions.Length > 0)
														msiPreferences.supportedEditions += ",";
													msiPreferences.supportedEditions += s;
												}
											}
										}
									}
								}
							}
							break;
							
					}
				}
			}
			else
			{
				// A real edition was picked, so the old edition in supportedEditions is replaced
				// by the new one. For example, with "A,B", an old edition A and a new edition C: A
				// is removed and C appended, giving "B,C". If C were already listed, nothing would
				// change.
				string oldSelectedItem = string.Empty;
				if (editionSelectedIndex >= 0)
					oldSelectedItem = (string)msiEditionCmb.Items[editionSelectedIndex];
				if (!string.IsNullOrEmpty(msiPreferences.supportedEditions) && !string.IsNullOrEmpty(oldSelectedItem))
				{
					string currentEdition = msiEditionCmb.Text;
					if (msiEditionCmb.SelectedIndex == -1)
						msiPreferences.supportedEditions = string.Empty;
					else
					{
						
						bool deleteOldEdition = false;
						List<string> sl = new List<string>(msiPreferences.supportedEditions.Split(new char[] {','}));
						int idx = sl.IndexOf(oldSelectedItem); 
						if (idx >= 0 && !sl.Contains(currentEdition))
						{
							sl.RemoveAt(idx);
							deleteOldEdition = true;
						}
					    if (!sl.Contains(currentEdition))
					    {
					        sl.Add(currentEdition);
					        deleteOldEdition = true;
					    }
						if (deleteOldEdition)
						{
							msiPreferences.supportedEditions = string.Empty;
							foreach (string s in sl)
							{
								if (msiPreferences.supportedEditions.Length > 0)
									msiPreferences.supportedEditions += ",";
								msiPreferences.supportedEditions += s;
							}
						}
					}
				}
			}
			lockEditionUpdate = false;
		}

        private void clickonceFilesTable_CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
			// Grid edits made while the form is being filled are not counted as preference
			// changes.
			if (!updating)
				preferencesChanged = true;
        }
        private void WebPublicationForm_Load(object sender, System.EventArgs e)
        {
        	// Change handlers stop ignoring events only after Load, so values set while the form
        	// is being built don't mark data as changed.
        	updating = false;
        }
      	private void msiInstallationFiles_Click(object sender, System.EventArgs e)
        {
			MsiInstallationFiles();
        }
        private void msiVersionCmb_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        	MsiSelectedVersionChanged();
        }
	}
}
