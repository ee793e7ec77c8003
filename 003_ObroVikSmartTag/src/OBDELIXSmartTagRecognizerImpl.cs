/*
 * Bridges the host's smart tag COM calls to a shared OBDELIXSmartTagModule and its OBDELIXSmartTag
 * components. The constructor creates or reuses the module kept in OBDELIXSmartTagGlobal, counts
 * itself as a holder and numbers the tags 1 to n; the host asks for names, descriptions and counts
 * by those numbers. Recognize and Recognize2 commit every case-folded match of a list tag's words,
 * or raise a custom tag's event with a commit callback that reads the site and tag stored on the
 * instance for that call. Dispose finalizes with the module and releases the shared reference.
 * Register is the COM registration hook.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObroVik.Projects.Common;

namespace ObroVik.SmartTag
{
	#region SmartTagRecognizerImpl

	///<summary>
	///  OBDELIXSmartTagRecognizerImpl.
	///  Used internally to implement the ISmartTagRecognizer interface.
	///</summary>
	///<remarks>
	///  Do not use it in your programs directly.
	///  Calls to the ISmartTagRecognizer/ISmartTagRecognizer2 methods are handled by the 
	///  corresponding methods of this class
	///</remarks>
	[Guid("608F0D86-E228-4a5e-BBE2-481E243FA7C0"), ClassInterface(ClassInterfaceType.None)]
    public class OBDELIXSmartTagRecognizerImpl : ISmartTagRecognizer, ISmartTagRecognizer2, IDisposable
    {
        #region internal class RegistrationChecker

        /// <summary>
        /// A process-wide table of type names, each with an optional object. IsRegistered reports
        /// whether a name is already present and adds it when it is not, so the first call for a
        /// name returns false and later calls return true.
        /// </summary>
        private static class RegistrationChecker
        {
            public static bool IsRegistered(string typeName, object instance)
            {
                if (RegistrationCheckList.ContainsKey(typeName))
                    return true;

                RegistrationCheckList.Add(typeName, instance);
                return false;
            }

            /// <summary>
            /// Returns the stored object. It returns null both for unknown names and for names
            /// recorded with a null object, which is how Register records them.
            /// </summary>
            public static object GetInstance(string typeName)
            {
                if (RegistrationCheckList.ContainsKey(typeName))
                    return RegistrationCheckList[typeName];

                return null;
            }

            public static System.Collections.Hashtable RegistrationCheckList = new System.Collections.Hashtable();
        }

        #endregion

        private bool disposed = false;
        /// <summary>
        /// Maps tag IDs 1 to tagCount onto the module's OBDELIXSmartTag components. It stays null
        /// when no module could be obtained.
        /// </summary>
        private System.Collections.SortedList smartTags;
        /// <summary>
        /// The number of tags the constructor found. The host treats IDs 1 to this value as valid.
        /// </summary>
        private int tagCount = 0;
        private OBDELIXSmartTagModule module = null;
        /// <summary>
        /// These three fields hold the site, tag name and active tag of the custom recognition in
        /// progress. Recognize and Recognize2 set them before raising the tag's event, and the
        /// commit callbacks read them.
        /// </summary>
        private object currentRecognizerSite;
        private string currentOBDELIXTag;
        private OBDELIXSmartTag activeST = null;

		/// <summary>
		/// OBDELIXSmartTagRecognizerImpl constructor.
		/// </summary>
		/// <param name="moduleType">A type of the smart tag module linked to this recognizer.</param>
        public OBDELIXSmartTagRecognizerImpl(Type moduleType)
        {
            // The module is created once and shared through OBDELIXSmartTagGlobal; later recognizers
            // reuse it. If creation throws, the error is shown and module and smartTags stay null.
            if (OBDELIXSmartTagGlobal.SmartTagModule == null)
            {
                try
                {
                    // The as-cast yields null without any message when moduleType does not derive
                    // from OBDELIXSmartTagModule.
                    OBDELIXSmartTagGlobal.SmartTagModule = Activator.CreateInstance(moduleType) as OBDELIXSmartTagModule;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // From here on the shared instance is used, whether it was just created or left by an
            // earlier recognizer.
            module = OBDELIXSmartTagGlobal.SmartTagModule;

            if (module != null)
            {
                // The holder count is raised only when a module exists, matching Dispose, which
                // releases only when module is non-null. ReleaseModule disposes the module when
                // the count falls back to zero.
                System.Threading.Interlocked.Increment(ref OBDELIXSmartTagGlobal.ModuleRefCount);
                // Each recognizer builds its own ID list, even though all recognizers share one
                // module.
                smartTags = new System.Collections.SortedList();
                if (module.GetContainer() != null)
                {
                    // Only OBDELIXSmartTag components get an ID, numbered 1, 2, 3 in container order;
                    // other components are skipped and use no number.
                    for (int i = 0; i < module.GetContainer().Components.Count; i++)
                    {
                        if (module.GetContainer().Components[i] is OBDELIXSmartTag)
                        {
                            tagCount++;
                            smartTags[tagCount] = module.GetContainer().Components[i];
                        }
                    }
                }

                // Hosts that report version 10 are initialised here with no application name.
                // Other hosts get DoRecognizerInitialize from SmartTagInitialize, with the host's
                // name. GetOfficeVersion falls back to 9, which skips this branch.
                if (GetOfficeVersion() == 10) // Excel 2002, Word 2002
                    module.DoRecognizerInitialize(this, string.Empty);
            }
        }

		/// <summary>
		/// OBDELIXSmartTagRecognizerImpl destructor.
		/// </summary>
        ~OBDELIXSmartTagRecognizerImpl()
        {
            // The disposed flag stops the module from being finalized or released a second time if
            // Dispose was already called.
            Dispose();
        }

        #region IDisposable Members

        /// <summary>
        ///  Disposes of the smart tag recognizer's resources.
        ///  Also, calls the smart tag module's DoRecognizerFinalize method.
        /// </summary>
        public void Dispose()
		{
			if (!disposed)
			{
				// The flag is set before any other work, so a repeated or reentrant call does
				// nothing.
				disposed = true;
				if (module != null)
				{
					// The module is told first, while this recognizer still holds it, because the
					// release below may dispose it.
					this.module.DoRecognizerFinalize(this);
					this.smartTags.Clear();
					// Only the last holder's release disposes the module. The global slot is
					// cleared only if it still refers to this module, so the next recognizer
					// creates a fresh one.
					OBDELIXSmartTagGlobal.ReleaseModule(this.module);
					// Once module is null, the interface members that check it return null or
					// their defaults.
					this.module = null;
				}
			}
		    GC.SuppressFinalize(this);
		}

        #endregion

        /// <summary>
        /// Valid IDs run from 1 to Count because the constructor adds keys 1, 2, 3 in sequence.
        /// With two tags, an ID of 0 or 3 gives null.
        /// </summary>
        private OBDELIXSmartTag this[int key]
        {
            get
            {
                if (key > 0 && key <= this.smartTags.Count)
                    return this.smartTags[key] as OBDELIXSmartTag;

                return null;
            }
        }

        private int SmartTagsCount
        {
            get { return this.smartTags.Count; }
        }

        ///<summary>
        ///  Returns the smart tag module linked to this smart tag recognizer.
        ///</summary>
        public OBDELIXSmartTagModule SmartTagModule
        {
            get
            {
                return this.module;
            }
        }

        /// <summary>
        /// Reads the default value of Excel's CurVer key, or Word's when Excel's key is absent or
        /// its value has no dot, and parses the text after the last dot. For example,
        /// "Excel.Application.10" gives 10. Returns 9 when neither key yields a number. A parse or
        /// registry error is passed to module.DoError and also gives 9.
        /// </summary>
        private int GetOfficeVersion()
        {
            try
            {
                using (OBDELIXRegistry registry = OBDELIXRegistry.ClassesRoot.OpenKey("Excel.Application\\CurVer", false))
                {
                    if (registry.CurrentKey != null)
                    {
                        // A key with no default value returns the fallback "Excel.Application.9",
                        // which parses to 9.
                        string ver = registry.CurrentKey.GetValue("", "Excel.Application.9").ToString();
                        int pi = ver.LastIndexOf(".");
                        if (pi >= 0)
                        {
                            ver = ver.Remove(0, pi + 1);
                            return Convert.ToInt32(ver);
                        }
                    }
                }
                using (OBDELIXRegistry registry = OBDELIXRegistry.ClassesRoot.OpenKey("Word.Application\\CurVer", false))
                {
                    if (registry.CurrentKey != null)
                    {
                        string ver = registry.CurrentKey.GetValue("", "Word.Application.9").ToString();
                        int pi = ver.LastIndexOf(".");
                        if (pi >= 0)
                        {
                            ver = ver.Remove(0, pi + 1);
                            return Convert.ToInt32(ver);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                module.DoError(this, ex);
            }
            return 9;
        }

        #region ISmartTagRecognizer Members

        /// <summary>
        /// The tag name is NamespaceURI + "#" + OBDELIXTag. An unknown ID or missing module gives null.
        /// </summary>
        string ISmartTagRecognizer.get_SmartTagName(int smartTagID)
        {
            if (module != null)
            {
                OBDELIXSmartTag smartTag = this[smartTagID];
                if (smartTag != null)
                    return module.NamespaceURI + "#" + smartTag.OBDELIXTag;
            }
            return null;
        }

        /// <summary>
        /// Looks up the description for the host's locale, and falls back to the entry at index 0
        /// when that text is null or empty.
        /// </summary>
        string ISmartTagRecognizer.get_Desc(int localeID)
        {
            if (module != null)
            {
                string d = module.Description[localeID];
                if (d != null && d != string.Empty)
                    return d;
                else
                    return module.Description[0];
            }
            return null;
        }

        /// <summary>
        /// An unknown ID makes the indexer return null, so the result is null.
        /// </summary>
        string ISmartTagRecognizer.get_SmartTagDownloadURL(int smartTagID)
        {
            OBDELIXSmartTag smartTag = this[smartTagID];
            if (smartTag != null)
                return smartTag.DownloadURL;
            return null;
        }

        /// <summary>
        /// Uses the same locale lookup and index-0 fallback as get_Desc, applied to LibraryName.
        /// </summary>
        string ISmartTagRecognizer.get_Name(int localeID)
        {
            if (module != null)
            {
                string d = module.LibraryName[localeID];
                if (d != null && d != string.Empty)
                    return d;
                else
                    return module.LibraryName[0];
            }
            return null;
        }

        /// <summary>
        /// Recognize hands this callback to custom tags. Calls where the index or length is zero or
        /// less are ignored. It gets a fresh property bag, lets the active tag fill it through
        /// DoRecognized, then commits NamespaceURI + "#" + the stored tag name over the given index
        /// and length. Once Recognize returns, activeST is null, so a later call commits without
        /// DoRecognized, using the site and tag left from the last custom recognition.
        /// </summary>
        private void CommitProc(int index, int length)
        {
            if (length > 0 && index > 0)
            {
                ISmartTagRecognizerSite rs = currentRecognizerSite as ISmartTagRecognizerSite;
                ISmartTagProperties props = rs.GetNewPropertyBag();
                if (activeST != null)
                {
                    try
                    {
                        activeST.DoRecognized(activeST, props);
                    }
                    catch (Exception error)
                    {
                        // An error while filling the bag is reported, but the tag is still
                        // committed with whatever the bag holds.
                        module.DoError(this, error);
                    }
                }
                rs.CommitSmartTag(module.NamespaceURI + "#" + currentOBDELIXTag, index, length, props);
            }
        }

        /// <summary>
        /// Lower-cases the text and each listed word with the locale's culture, or with the
        /// invariant culture when localeID is 0, then walks the tags in ID order. For a list tag,
        /// every occurrence of each word is committed at a position one past the search result. For
        /// a custom tag, the tag's DoRecognize event gets the raw text and a commit callback. Only
        /// these two kinds have a case, so tags of any other kind do nothing.
        /// </summary>
        void ISmartTagRecognizer.Recognize(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite recognizerSite)
        {
            string w;
            int pos, len;
            OBDELIXSmartTag st;
            ISmartTagProperties p;
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            if (localeID != 0)
                ci = new System.Globalization.CultureInfo(localeID);
            string ltext = text.ToLower(ci);
            for (int j = 1; j <= smartTags.Count; j++)
            {
                // The list holds only OBDELIXSmartTag components, so this cast does not yield
                // null.
                st = smartTags[j] as OBDELIXSmartTag;
                switch (st.Kind)
                {
                    case OBDELIXSmartTagKindType.ktList:
                        for (int i = 0; i < st.RecognizedWords.Count; i++)
                        {
                            w = st.RecognizedWords[i].ToLower(ci);
                            // The search result is shifted up by one, so a result of -1 becomes 0
                            // and ends the while loop.
                            pos = ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(ltext, w) + 1;
                            len = w.Length;
                            while (pos > 0)
                            {
                                try
                                {
                                    // Each match gets its own property bag, which DoRecognized
                                    // fills before the commit. An exception here is reported, and
                                    // the search moves on to the next match.
                                    p = recognizerSite.GetNewPropertyBag();
                                    st.DoRecognized(st, p);
                                    recognizerSite.CommitSmartTag(module.NamespaceURI + "#" + st.OBDELIXTag, pos, len, p);
                                }
                                catch (Exception error)
                                {
                                    module.DoError(this, error);
                                }

                                // The next search starts at pos + len. A 2-character word with a
                                // search result of 0 gives pos 1, is committed at (1, 2), and the
                                // search resumes from 3. Once pos + len reaches the text length,
                                // pos becomes 0 and that word is done.
                                if (pos + len < ltext.Length)
                                    pos = ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(ltext, w, pos + len) + 1;
                                else
                                    pos = 0;
                            }
                        }
                        break;
                    case OBDELIXSmartTagKindType.ktCustom:
                        try
                        {
                            // The site and tag name are stored before the event so CommitProc can
                            // find them while the handler runs. Recognize passes an empty
                            // application name and no token list.
                            this.currentRecognizerSite = recognizerSite;
                            this.currentOBDELIXTag = st.OBDELIXTag;
                            OBDELIXSmartTagRecognizeEventArgs recognizeEvent = new
                                OBDELIXSmartTagRecognizeEventArgs(text, dataType, localeID,
                                string.Empty, null, new OBDELIXSmartTagCommitProc_EventHandler(this.CommitProc));
                            // Set just before the event is raised. The finally block clears it
                            // even if the handler throws, and that error is reported wrapped in
                            // OBDELIXExternalException.
                            this.activeST = st;
                            st.DoRecognize(st, recognizeEvent);
                        }
                        catch (Exception error)
                        {
                            module.DoError(this, OBDELIXExternalException.Wrap(error));
                        }
                        finally
                        {
                            this.activeST = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The count of tags found at construction; other components in the container are not
        /// counted.
        /// </summary>
        int ISmartTagRecognizer.SmartTagCount
        {
            get { return this.tagCount; }
        }

        /// <summary>
        /// Uses the runtime type, so a derived recognizer reports its own full name.
        /// </summary>
        string ISmartTagRecognizer.ProgId
        {
            get { return this.GetType().FullName; }
        }

        #endregion
        #region ISmartTagRecognizer2 Members

        /// <summary>
        /// Follows the same steps as CommitProc, but Recognize2 hands it out, and its site was
        /// stored as an ISmartTagRecognizerSite2.
        /// </summary>
        private void CommitProc2(int index, int length)
        {
            if (length > 0 && index > 0)
            {
                ISmartTagRecognizerSite rs = currentRecognizerSite as ISmartTagRecognizerSite2;
                ISmartTagProperties props = rs.GetNewPropertyBag();
                if (activeST != null)
                {
                    try
                    {
                        activeST.DoRecognized(activeST, props);
                    }
                    catch (Exception error)
                    {
                        module.DoError(this, error);
                    }
                }
                rs.CommitSmartTag(module.NamespaceURI + "#" + currentOBDELIXTag, index, length, props);
            }
        }

        /// <summary>
        /// Follows Recognize step for step, except that custom tags receive the host's application
        /// name and token list, and the CommitProc2 callback.
        /// </summary>
        void ISmartTagRecognizer2.Recognize2(string text, IF_TYPE dataType, int localeID, ISmartTagRecognizerSite2 recognizerSite2, string applicationName, ISmartTagTokenList tokenList)
        {
            string w;
            int pos, len;
            OBDELIXSmartTag st;
            ISmartTagProperties p;
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            if (localeID != 0)
                ci = new System.Globalization.CultureInfo(localeID);
            string ltext = text.ToLower(ci);
            for (int j = 1; j <= smartTags.Count; j++)
            {
                st = smartTags[j] as OBDELIXSmartTag;
                switch (st.Kind)
                {
                    case OBDELIXSmartTagKindType.ktList:
                        for (int i = 0; i < st.RecognizedWords.Count; i++)
                        {
                            w = st.RecognizedWords[i].ToLower(ci);
                            pos = ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(ltext, w) + 1;
                            len = w.Length;
                            while (pos > 0)
                            {
                                try
                                {
                                    p = recognizerSite2.GetNewPropertyBag();
                                    st.DoRecognized(st, p);
                                    recognizerSite2.CommitSmartTag(module.NamespaceURI + "#" + st.OBDELIXTag, pos, len, p);
                                }
                                catch (Exception error)
                                {
                                    module.DoError(this, error);
                                }

                                if (pos + len < ltext.Length)
                                    pos = ObroVik.Projects.Common.Utilities.IndexOfOBDELIXString(ltext, w, pos + len) + 1;
                                else
                                    pos = 0;
                            }
                        }
                        break;
                    case OBDELIXSmartTagKindType.ktCustom:
                        try
                        {
                            this.currentRecognizerSite = recognizerSite2;
                            this.currentOBDELIXTag = st.OBDELIXTag;
                            OBDELIXSmartTagRecognizeEventArgs recognizeEvent = new
                                OBDELIXSmartTagRecognizeEventArgs(text, dataType, localeID,
                                applicationName, tokenList, new OBDELIXSmartTagCommitProc_EventHandler(this.CommitProc2));
                            this.activeST = st;
                            st.DoRecognize(st, recognizeEvent);
                        }
                        catch (Exception error)
                        {
                            module.DoError(this, OBDELIXExternalException.Wrap(error));
                        }
                        finally
                        {
                            this.activeST = null;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// For a known ID, raises the tag's property page handler, and reports any error wrapped in
        /// OBDELIXExternalException. Unknown IDs or a missing module do nothing.
        /// </summary>
        void ISmartTagRecognizer2.DisplayPropertyPage(int smartTagID, int localeID)
        {
            if (module != null)
            {
                OBDELIXSmartTag st = this[smartTagID];
                if (st != null)
                {
                    try
                    {
                        st.DoPropertyPage(st, localeID);
                    }
                    catch (Exception error)
                    {
                        module.DoError(this, OBDELIXExternalException.Wrap(error));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the tag's IsPropertyPage flag, or true when the module is missing or the ID is
        /// unknown.
        /// </summary>
        bool ISmartTagRecognizer2.get_PropertyPage(int smartTagID, int LocaleID)
        {
            if (module != null)
            {
                OBDELIXSmartTag st = this[smartTagID];
                if (st != null)
                    return st.IsPropertyPage;
            }
            return true;
        }

        /// <summary>
        /// Shows the About form modally, on top and centred, with the status "Trial". The module is
        /// initialised with the host's application name only after the form is closed.
        /// </summary>
        void ISmartTagRecognizer2.SmartTagInitialize(string applicationName)
        {
            ObroVik.Design.About about = new ObroVik.Design.About();
            if (about != null)
            {
                about.TopMost = true;
                about.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                about.Status = "Trial";
                about.ShowDialog();
                about.Dispose();
            }

            if (module != null)
                module.DoRecognizerInitialize(this, applicationName);
        }

        #endregion

        /// <summary>
        /// Appends one UTF-8 line to the registrator's log stream when that stream exists: the
        /// time, the handle value, then the text. Any exception is swallowed, so logging cannot
        /// interrupt registration.
        /// </summary>
        private static void WriteToLog(string text)
        {
            System.IO.FileStream fs = Deployment.OBDELIXRegistrator.LogFile;
            try
            {
                if (fs != null)
                {
                    string timeString = string.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    // The format pads with spaces, which become zeros. For example, 9:05:03 is
                    // first formatted as " 9: 5: 3" and becomes "09:05:03".
                    timeString = timeString.Replace(' ', '0');
                    // "d4" writes the handle value with at least four digits, padded with zeros.
                    timeString = timeString + " " + fs.SafeFileHandle.DangerousGetHandle().ToInt64().ToString("d4") + " ";
                    byte[] buff = System.Text.Encoding.UTF8.GetBytes(timeString + text + Environment.NewLine);
                    fs.Write(buff, 0, buff.Length);
                }
            }
            catch { }
        }

        #region COM Registration
        /// <summary>
        /// The COM registration hook. It reads the type's Guid attribute and, if one is found,
        /// picks 32- or 64-bit base keys and a class root, and calls SetInprocServer for the type's
        /// CLSID key. It then logs whether the key was written, and on WOW64 systems repeats the
        /// work once for the other registry view. The finally block disposes the keys whether or
        /// not registration succeeds.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        public static void Register(System.Type t)
        {
            bool isWow64 = false;
            string guid = string.Empty;
            ObroVik.Projects.Common.OBDELIXRegistryKey rkLM = null;
            ObroVik.Projects.Common.OBDELIXRegistryKey rkCR = null;
            ObroVik.Projects.Common.OBDELIXRegistryKey rkCU = null;
            try
            {
                foreach (System.Attribute attr in t.GetCustomAttributes(false))
                {
                    // The attribute is matched by its type's full name through
                    // CompareOBDELIXStrings. Without a Guid attribute, the method only runs the
                    // finally block, where the keys are still null.
                    if (ObroVik.Projects.Common.Utilities.CompareOBDELIXStrings(attr.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
                    {
                        guid = (attr as System.Runtime.InteropServices.GuidAttribute).Value;
                        break;
                    }
                }

                if (guid != string.Empty)
                {
                    bool is32 = true;
                    bool is32Only = false;

                    // Returns the WOW64 flag and can change is32 through ref. is32 then picks the
                    // 32- or 64-bit base keys below.
                    isWow64 = ObroVik.Projects.Common.Utilities.CheckSystemWow64Support(ref is32);

                    // If the per-user CLSID key cannot be opened for writing, is32Only is set and
                    // ClassesRoot becomes the class root. Otherwise the per-user Software\Classes
                    // key is used.
                    using (ObroVik.Projects.Common.OBDELIXRegistry rk = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser.OpenKey("Software\\Classes\\CLSID\\{" + guid + "}", true))
                    {
                        if (rk.CurrentKey == null)
                            is32Only = true;
                    }
                    if (is32Only)
                    {
                        if (is32)
                        {
                            rkCU = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser32;
                            rkCR = ObroVik.Projects.Common.OBDELIXRegistry.ClassesRoot32;
                            rkLM = ObroVik.Projects.Common.OBDELIXRegistry.LocalMachine32;
                        }
                        else
                        {
                            rkCU = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser64;
                            rkCR = ObroVik.Projects.Common.OBDELIXRegistry.ClassesRoot64;
                            rkLM = ObroVik.Projects.Common.OBDELIXRegistry.LocalMachine64;
                        }
                    }
                    else
                    {
                        if (is32)
                        {
                            rkCU = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser32;
                            rkLM = ObroVik.Projects.Common.OBDELIXRegistry.LocalMachine32;
                            rkCR = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser32.OpenSubKey("Software\\Classes", true);
                        }
                        else
                        {
                            rkCU = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser64;
                            rkLM = ObroVik.Projects.Common.OBDELIXRegistry.LocalMachine64;
                            rkCR = ObroVik.Projects.Common.OBDELIXRegistry.CurrentUser64.OpenSubKey("Software\\Classes", true);
                        }
                    }
                    bool do64Job = false;
                    // The loop runs once, or twice on WOW64, where the second pass repeats the
                    // write and the log check after the keys are switched to the other platform.
                    do
                    {
                        using (ObroVik.Projects.Common.OBDELIXRegistryKey rk = rkCR.OpenSubKey("CLSID\\{" + guid + "}", true))
                        {
                            if (rk != null)
                            {
                                ObroVik.Projects.Common.Utilities.SetInprocServer(rk, t, "{42DF579F-66E2-476E-B25E-D321E582F4C2}", string.Empty, is32, null);
                            }
                        }

                        // Logging is skipped for types already recorded. The type is recorded only
                        // after the loop, so both passes log on the first registration in the
                        // process, and later calls for the same type log nothing.
                        if (!OBDELIXSmartTagRecognizerImpl.RegistrationChecker.RegistrationCheckList.ContainsKey(t.FullName))
                        {
                            object value;
                            string subKeyName = @"CLSID\{" + guid + @"}\InprocServer32";
                            // A non-empty result with a non-empty string value logs success with
                            // that value. A non-empty result with any other value logs that the
                            // default value was not set. An empty result logs that the key was not
                            // created.
                            string retVal = ObroVik.Projects.Common.Utilities.IsRegistryKeyWritten(rkCR, subKeyName, string.Empty, out value);
                            string strMsg = rkCR.TargetRegistryHive == ObroVik.Projects.Common.OBDELIXTargetRegistryHive.trh64Bits ? "64" : "32";
                            string fullName = rkCR.BaseKeyName + "\\" + subKeyName;
                            if (!string.IsNullOrEmpty(retVal))
                            {
                                if (value is string && !string.IsNullOrEmpty((string)value))
                                    WriteToLog(string.Format("{0} bits. The '{1}' registry key was created successfully for the '{2}' class: {3}", strMsg, fullName, t.FullName, value));
                                else
                                    WriteToLog(string.Format("{0} bits. The default value of the '{1}' registry key was not set for the '{2}' class.", strMsg, fullName, t.FullName));
                            }
                            else
                                WriteToLog(string.Format("{0} bits. The '{1}' registry key was not created for the '{2}' class.", strMsg, fullName, t.FullName));
                        }

                        // On the first WOW64 pass, this registers the type for the hive opposite
                        // rkCR's current one, swaps all three keys to the other platform and sets
                        // do64Job so the loop repeats. On the second pass do64Job is already true,
                        // so the else branch clears it and the loop ends.
                        if (isWow64 && !do64Job)
                        {
                            do64Job = true;
                            if (rkCR.TargetRegistryHive == ObroVik.Projects.Common.OBDELIXTargetRegistryHive.trh64Bits)
                                ObroVik.Projects.Common.Utilities.Instance.RegisterType(t, true, is32Only, ObroVik.Projects.Common.OBDELIXTargetRegistryHive.trh32Bits, false, null);
                            else
                                ObroVik.Projects.Common.Utilities.Instance.RegisterType(t, true, is32Only, ObroVik.Projects.Common.OBDELIXTargetRegistryHive.trh64Bits, false, null);
                            if (rkCR != null)
                                rkCR.SwapPlatform();
                            if (rkLM != null)
                                rkLM.SwapPlatform();
                            if (rkCU != null)
                                rkCU.SwapPlatform();
                        }
                        else
                            do64Job = false;
                    }
                    while (do64Job);
                    // Records the type with a null object, so later Register calls for it skip the
                    // log check.
                    OBDELIXSmartTagRecognizerImpl.RegistrationChecker.IsRegistered(t.FullName, null);
                }
            }
            finally
            {
                if (rkCR != null)
                    rkCR.Dispose();
                if (rkLM != null)
                    rkLM.Dispose();
                if (rkCU != null)
                    rkCU.Dispose();
            }
        }
        #endregion
    }
	#endregion
}
