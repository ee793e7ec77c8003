/*
 * Holds a design-time component for one smart tag action (a localized caption plus a Click event)
 * and a COM class that implements the smart tag action interfaces over the smart tags found in a
 * shared module's container. The COM class's constructor gets or creates the shared module, counts
 * a reference to it, and indexes its smart tags by 1-based position. The host resolves names, verb
 * counts and verb IDs first; get_VerbID stamps each action with its ID, and the caption, name and
 * invoke methods find actions by that stamped ID, so they match nothing until it has run. Register
 * writes per-user COM registration for one or both registry views and logs the outcome.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Runtime.InteropServices;
using ObroVik.Projects.Common;

namespace ObroVik.SmartTag {

  #region OBDELIXSmartTagAction
  /// <summary>
  /// Component placed on a smart tag at design time; the owning collection and verb ID are set
  /// through internal members by other classes in this assembly.
  /// </summary>
  [
  ToolboxItem(false), 
  ComVisible(false),  
  DesignTimeVisible(false),
  Designer("ObroVik.Design.OBDELIXSmartTagActionDesigner, ObroVik.Design.2005"),
  DesignerSerializer("ObroVik.Design.OBDELIXLocalizedStringsCodeDomSerializer, ObroVik.Design.2005",
    "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design"),
  ]
  public sealed class OBDELIXSmartTagAction : System.ComponentModel.Component {
    /// <summary>
    /// Raised through DoClick when the host invokes the verb whose ID matches VerbID.
    /// </summary>
    [Description("Occurs when the user clicks the action item in the smart tag context menu.")]
    public event ObroVik.SmartTag.OBDELIXSmartTagAction_EventHandler Click;

    /// <summary>
    /// Guards Dispose so the caption is cleared and the collection detached at most once.
    /// </summary>
    private bool disposed = false;
    private string obdelixTag = "";
    private System.ComponentModel.Container components = null;
    /// <summary>
    /// Replaced with an empty list whenever null is assigned, so readers can index it without a
    /// null check.
    /// </summary>
    private OBDELIXLocalizedList caption = null;

    /// <summary>
    /// Back-reference set by SetCollection; Dispose uses it to take this action out of its
    /// collection.
    /// </summary>
    private OBDELIXSmartTagActionCollection collection;
    /// <summary>
    /// Set by get_VerbID as smartTagPosition * 100 + verbIndex.
    /// </summary>
    private int verbID;

    #region ILC: Constructors and destructors
    public OBDELIXSmartTagAction() {
      this.InitializeComponent();
    }

    public OBDELIXSmartTagAction(System.ComponentModel.IContainer container) {
      container.Add(this);
      this.InitializeComponent();
    }

    /// <summary>
    /// Runs once per AppDomain, before the first instance or static member of this type is used.
    /// </summary>
    static OBDELIXSmartTagAction() {
      Utilities.UpdateTypeAttributes(typeof(OBDELIXSmartTagAction));
    }

    /// <summary>
    /// Cleanup runs only on the explicit disposing path, never from finalization, because it
    /// touches other managed objects.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (!disposed) {
          disposed = true;
          this.caption.Clear();

          if (this.collection != null) {
            this.collection.Remove(this);
          }
        }
      }
      base.Dispose(disposing);
    }
    #endregion
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.caption = new OBDELIXLocalizedList();
    }

    #region DesignTime Props
    //design-time OBDELIXTag
    [
    Browsable(true), 
    Description("A string value that uniquely identifies the smart tag action."), 
    DefaultValue("")
    ]
    public string OBDELIXTag {
      get { return obdelixTag; }
      // Spaces are stripped on assignment, so "Open Map" is stored as "OpenMap";
      // get_VerbNameFromID returns this stored form.
      set { this.obdelixTag = value.Replace(" ", ""); }
    }

    //design-time Caption property
    [
    Browsable(true), 
    Description("The caption of the smart tag action."),
    DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
    TypeConverter("ObroVik.Design.OBDELIXLocalizedStringsConverter, ObroVik.Design.2005"),
    ]
    public OBDELIXLocalizedList Caption {
      get { return this.caption; }
      // Null is turned into an empty list so Caption is never null.
      set {
        this.caption = value;
        if (this.caption == null) {
          this.caption = new OBDELIXLocalizedList();
        }
      }
    }
    #endregion
    internal int VerbID {
      get { return verbID; }
      set { verbID = value; }
    }

    internal void SetCollection(OBDELIXSmartTagActionCollection collection) {
      this.collection = collection;
    }

    /// <summary>
    /// Exposes the protected Component.DesignMode to other classes in this assembly.
    /// </summary>
    internal bool IsDesignMode {
      get { return this.DesignMode; }
    }

    /// <summary>
    /// Raises Click only when a handler is attached; exceptions from handlers reach the caller,
    /// which in the invoke methods wraps and reports them.
    /// </summary>
    internal void DoClick(object sender, OBDELIXSmartTagActionEventArgs e) {
      if (Click != null) {
        Click(sender, e);
      }
    }
  }
  #endregion

  #region OBDELIXSmartTagActionImpl
  /// <summary>
  /// With no class interface, COM clients reach this object only through the interfaces it
  /// implements; the Guid is the CLSID that Register looks up by reflection.
  /// </summary>
  [
  ClassInterface(ClassInterfaceType.None), 
  Guid("C8EEF694-E009-49ec-ADCD-A47EBDF1803F")
  ]
  public class OBDELIXSmartTagActionImpl : ISmartTagAction, ISmartTagAction2, IDisposable {
    private bool disposed = false;
    /// <summary>
    /// Maps keys 1..tagCount to smart tag components in container order.
    /// </summary>
    private SortedList smartTags;
    private int tagCount = 0;
    private OBDELIXSmartTagModule module;

    public OBDELIXSmartTagActionImpl(Type moduleType) {
      // The module is created once and kept in OBDELIXSmartTagGlobal, so later instances reuse
      // it. If creation fails, the error is shown and module stays null, which makes the getters
      // return null.
      if (OBDELIXSmartTagGlobal.SmartTagModule == null) {
        try {
          OBDELIXSmartTagGlobal.SmartTagModule = Activator.CreateInstance(moduleType) as OBDELIXSmartTagModule;
        }
        catch (System.Exception ex) {
          MsgBox.ShowError(null, ex.Message, ex.Source);
        }
      }
      module = OBDELIXSmartTagGlobal.SmartTagModule;
      if (module != null) {
        // Paired with OBDELIXSmartTagGlobal.ReleaseModule in Dispose, so the shared module can
        // tell how many instances still use it.
        System.Threading.Interlocked.Increment(ref OBDELIXSmartTagGlobal.ModuleRefCount);
        smartTags = new SortedList();
        if (module.GetContainer() != null) {
          // Only OBDELIXSmartTag components receive keys, which start at 1; a container holding
          // [tag, other, tag] yields keys 1 and 2.
          for (int i = 0; i < module.GetContainer().Components.Count; i++) {
            if (module.GetContainer().Components[i] is OBDELIXSmartTag) {
              tagCount++;
              smartTags[tagCount] = module.GetContainer().Components[i];
            }
          }
        }
      }
    }

    /// <summary>
    /// Lets the module reference be released even when a client never calls Dispose.
    /// </summary>
    ~OBDELIXSmartTagActionImpl() {
      Dispose();
    }

    /// <summary>
    /// Clears the table and releases the module once; SuppressFinalize stops the finalizer from
    /// repeating this work.
    /// </summary>
    public void Dispose() {
      if (!disposed) {
        disposed = true;
        if (module != null) {
          smartTags.Clear();
          OBDELIXSmartTagGlobal.ReleaseModule(module);
        }
      }
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Returns null for any key outside 1..Count, so the caption and name getters return null for
    /// unknown IDs.
    /// </summary>
    private OBDELIXSmartTag this[int key] {
      get {
        if (key > 0 && key <= smartTags.Count) {
          return smartTags[key] as OBDELIXSmartTag;
        }
        return null;
      }
    }

    private int SmartTagsCount {
      get { return smartTags.Count; }
    }

    public OBDELIXSmartTagModule SmartTagModule {
      get { return this.module; }
    }

    /// <summary>
    /// Reads the default value of Excel's CurVer key and keeps the text after the last dot, so
    /// "Excel.Application.11" gives 11. When that key is absent it tries Word's key in the same
    /// way, and it falls back to 9. Errors, such as a non-numeric suffix, go to module.DoError.
    /// </summary>
    private int GetOfficeVersion() {
      try {
        using (OBDELIXRegistry OBDELIXRegistry = OBDELIXRegistry.ClassesRoot.OpenKey(@"Excel.Application\CurVer", false)) {
          if (OBDELIXRegistry.CurrentKey != null) {
            string progID = OBDELIXRegistry.CurrentKey.GetValue("", @"Excel.Application.9").ToString();
            int dotPos = progID.LastIndexOf(".");
            if (dotPos >= 0) {
              progID = progID.Remove(0, dotPos + 1);
              return Convert.ToInt32(progID);
            }
          }
        }
        using (OBDELIXRegistry OBDELIXRegistry = OBDELIXRegistry.ClassesRoot.OpenKey(@"Word.Application\CurVer", false)) {
          if (OBDELIXRegistry.CurrentKey != null) {
            string progID = OBDELIXRegistry.CurrentKey.GetValue("", @"Word.Application.9").ToString();
            int dotPos = progID.LastIndexOf(".");
            if (dotPos >= 0) {
              progID = progID.Remove(0, dotPos + 1);
              return Convert.ToInt32(progID);
            }
          }
        }
      }
      catch (System.Exception ex) {
        module.DoError(this, ex);
      }
      return 9;
    }

    #region  ISmartTagAction Members 
    /// <summary>
    /// Uses the caption for the requested locale; when that is null or empty it falls back to the
    /// entry at index 0.
    /// </summary>
    string ISmartTagAction.get_SmartTagCaption(int smartTagID, int localeID) {
      if (module != null) {
        OBDELIXSmartTag s = this[smartTagID];
        if (s != null) {
          string caption = s.Caption[localeID];
          if ((caption != null) && (caption != String.Empty)) {
            return caption;
          }
          else {
            return s.Caption[0];
          }
        }
      }
      return null;
    }

    string ISmartTagAction.get_SmartTagName(int smartTagID) {
      if (module != null) {
        OBDELIXSmartTag s = this[smartTagID];
        if (s != null) {
          // Smart tag names take the form NamespaceURI#OBDELIXTag. get_VerbCount and get_VerbID
          // match against the same form.
          return module.NamespaceURI + "#" + s.OBDELIXTag;
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the smart tag whose full name matches, then raises its ActionNeeded so handlers can
    /// fill Actions before they are counted. A handler exception is reported, and the count is
    /// still returned. An unknown name gives 0.
    /// </summary>
    int ISmartTagAction.get_VerbCount(string smartTagName) {
      for (int i = 1; i <= smartTags.Count; i++) {
        OBDELIXSmartTag s = (smartTags[i] as OBDELIXSmartTag);
        if (smartTagName == module.NamespaceURI + "#" + s.OBDELIXTag) {
          try {
            s.DoActionNeeded(s, EventArgs.Empty);
          }
          catch (System.Exception ex) {
            module.DoError(this, OBDELIXExternalException.Wrap(ex));
          }

          return s.Actions.Count;
        }
      }
      return 0;
    }

    /// <summary>
    /// Returns the module description for the locale, falling back to the index 0 entry when it is
    /// null or empty.
    /// </summary>
    string ISmartTagAction.get_Desc(int localeID) {
      if (module != null) {
        string desc = module.Description[localeID];
        if ((desc != null) && (desc != String.Empty)) {
          return desc;
        }
        else {
          return module.Description[0];
        }
      }
      return null;
    }

    /// <summary>
    /// verbIndex is 1-based. For the second smart tag's third action the ID is 2 * 100 + 3 = 203.
    /// IDs stay distinct only while each tag has fewer than 100 actions; with 101 actions, tag 1
    /// verb 101 and tag 2 verb 1 would both get 201.
    /// </summary>
    int ISmartTagAction.get_VerbID(string smartTagName, int verbIndex) {
      for (int i = 1; i <= smartTags.Count; i++) {
        OBDELIXSmartTag s = (smartTags[i] as OBDELIXSmartTag);
        if (smartTagName == module.NamespaceURI + "#" + s.OBDELIXTag) {
          s.Actions[verbIndex - 1].VerbID = i * 100 + verbIndex;
          return s.Actions[verbIndex - 1].VerbID;
        }
      }
      return 0;
    }

    /// <summary>
    /// Returns the module library name for the locale, with the same fallback to index 0.
    /// </summary>
    string ISmartTagAction.get_Name(int localeID) {
      if (module != null) {
        string name = module.LibraryName[localeID];
        if ((name != null) && (name != String.Empty)) {
          return name;
        }
        else {
          return module.LibraryName[0];
        }
      }
      return null;
    }

    /// <summary>
    /// Scans every tag's actions for the stamped ID and returns the first match's caption, falling
    /// back to its index 0 entry.
    /// </summary>
    string ISmartTagAction.get_VerbCaptionFromID(int verbID, string applicationName, int localeID) {
      string name;
      for (int i = 1; i <= smartTags.Count; i++) {
        OBDELIXSmartTag s = smartTags[i] as OBDELIXSmartTag;
        for (int j = 0; j < s.Actions.Count; j++) {
          if (s.Actions[j].VerbID == verbID) {
            name = s.Actions[j].Caption[localeID];
            if ((name != null) && (name != String.Empty)) {
              return name;
            }
            else {
              return s.Actions[j].Caption[0];
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Stops at the first action whose ID matches, across all tags. Locale 0 goes into the event
    /// args because this interface passes none. Handler exceptions are wrapped and passed to
    /// module.DoError and are not rethrown.
    /// </summary>
    void ISmartTagAction.InvokeVerb(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml) {
      OBDELIXSmartTag smartTag = null;
      OBDELIXSmartTagAction action = null;

      for (int s = 1; s <= smartTags.Count; s++) {
        smartTag = smartTags[s] as OBDELIXSmartTag;
        for (int j = 0; j < smartTag.Actions.Count; j++) {
          if (smartTag.Actions[j].VerbID == verbID) {
            action = smartTag.Actions[j];
            break;
          }
        }
        if (action != null) {
          break;
        }
      }
      if (action != null) {
        try {
          action.DoClick(action, new OBDELIXSmartTagActionEventArgs(applicationName, target, text, xml, 0, properties));
        }
        catch (System.Exception ex) {
          module.DoError(this, OBDELIXExternalException.Wrap(ex));
        }
      }
    }

    /// <summary>
    /// Returns the matching action's space-free OBDELIXTag, or null when no action holds the ID.
    /// </summary>
    string ISmartTagAction.get_VerbNameFromID(int verbID) {
      for (int i = 1; i <= smartTags.Count; i++) {
        OBDELIXSmartTag s = smartTags[i] as OBDELIXSmartTag;
        for (int j = 0; j < s.Actions.Count; j++) {
          if (s.Actions[j].VerbID == verbID) {
            return s.Actions[j].OBDELIXTag;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Equals the number of keys in smartTags.
    /// </summary>
    int ISmartTagAction.SmartTagCount {
      get { return tagCount; }
    }

    /// <summary>
    /// Uses the runtime type, so a derived class reports its own full name.
    /// </summary>
    string ISmartTagAction.ProgId {
      get { return this.GetType().FullName; }
    }
    #endregion

    #region ISmartTagAction2 Members 
    /// <summary>
    /// Always asks the host to show the indicator, whatever the verb, application or locale.
    /// </summary>
    bool ISmartTagAction2.get_ShowSmartTagIndicator(int VerbID, string ApplicationName, int LocaleID) {
      return true;
    }

    /// <summary>
    /// Always reports dynamic captions, so the host requests them through get_VerbCaptionFromID2.
    /// </summary>
    bool ISmartTagAction2.get_IsCaptionDynamic(int VerbID, string ApplicationName, int LocaleID) {
      return true;
    }

    /// <summary>
    /// Does the same lookup as get_VerbCaptionFromID; the extra context arguments do not affect the
    /// result.
    /// </summary>
    string ISmartTagAction2.get_VerbCaptionFromID2(int verbID, string applicationName, int localeID, ISmartTagProperties properties, string text, string xml, object target)
    {
      string name;
      for (int i = 1; i <= smartTags.Count; i++)
      {
        OBDELIXSmartTag s = smartTags[i] as OBDELIXSmartTag;
        for (int j = 0; j < s.Actions.Count; j++)
        {
          if (s.Actions[j].VerbID == verbID)
          {
            name = s.Actions[j].Caption[localeID];
            if ((name != null) && (name != String.Empty))
            {
              return name;
            }
            else
            {
              return s.Actions[j].Caption[0];
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Does the same lookup and error handling as InvokeVerb, but passes the host's localeID into
    /// the event args.
    /// </summary>
    void ISmartTagAction2.InvokeVerb2(int verbID, string applicationName, object target, ISmartTagProperties properties, string text, string xml, int localeID)
    {
      OBDELIXSmartTag smartTag = null;
      OBDELIXSmartTagAction action = null;

      for (int s = 1; s <= smartTags.Count; s++) {
        smartTag = (smartTags[s] as OBDELIXSmartTag);
        for (int j = 0; j < (smartTag).Actions.Count; j++) {
          if (smartTag.Actions[j].VerbID == verbID) {
            action = smartTag.Actions[j];
            break;
          }
        }
        if (action != null) {
          break;
        }
      }
      if (action != null) {
        try {
          action.DoClick(action, new OBDELIXSmartTagActionEventArgs(applicationName, target, text, xml, localeID, properties));
        }
        catch (System.Exception ex) {
          module.DoError(this, OBDELIXExternalException.Wrap(ex));
        }
      }
    }

    /// <summary>
    /// Needs no per-application setup; the tag table is built in the constructor.
    /// </summary>
    void ISmartTagAction2.SmartTagInitialize(string applicationName){}
    #endregion

    /// <summary>
    /// Writes only when the registrator has an open log file, and any failure is swallowed. The
    /// time prefix is padded and then zero-filled, so 9:05:03 first formats as " 9: 5: 3" and
    /// becomes "09:05:03". The file handle value follows, formatted to at least four digits.
    /// </summary>
    private static void WriteToLog(string text) {
      System.IO.FileStream logFile = ObroVik.Deployment.OBDELIXRegistrator.LogFile;
      try {
        if (logFile != null) {
          string dateTimeStr = String.Format("{0,2:d}:{1,2:d}:{2,2:d}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
          dateTimeStr = dateTimeStr.Replace(' ', '0');
          dateTimeStr += (" " + logFile.SafeFileHandle.DangerousGetHandle().ToInt64().ToString("d4") + " ");
          byte[] bytes = System.Text.Encoding.UTF8.GetBytes(dateTimeStr + text + Environment.NewLine);
          logFile.Write(bytes, 0, bytes.Length);
        }
      }
      catch {
      }
    }

    #region COM Registration Function(s)
    /// <summary>
    /// Invoked during COM registration of the assembly. It does nothing unless the type carries a
    /// GuidAttribute.
    /// </summary>
    [ComRegisterFunction()]
    public static void Register(Type t) {
      bool dualMode = false;
      string guid = string.Empty;
      OBDELIXRegistryKey classesRoot = null, classesRootAlt = null, currentUser = null;
      try {
        foreach (Attribute att in t.GetCustomAttributes(false)) {
          if (Utilities.CompareOBDELIXStrings(att.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute")) {
            guid = (att as GuidAttribute).Value;
            break;
          }
        }
        if (guid != string.Empty) {

          bool is32on64 = true;

          bool createdNew = false;
          // Fills is32on64 through the ref argument; the return value says whether both registry
          // views must be written.
          dualMode = Utilities.CheckSystemWow64Support(ref is32on64);
          // createdNew is set when the per-user CLSID key could not be opened. It decides whether
          // classesRoot is the ClassesRoot view or the per-user Software\Classes subkey.
          using (OBDELIXRegistry OBDELIXRegistry = OBDELIXRegistry.CurrentUser.OpenKey(@"Software\Classes\CLSID\{" + guid + "}", true)) {
            if (OBDELIXRegistry.CurrentKey == null) {
              createdNew = true;
            }
          }
          if (createdNew) {
            if (is32on64) {
              currentUser = OBDELIXRegistry.CurrentUser32;
              classesRoot = OBDELIXRegistry.ClassesRoot32;
              classesRootAlt = OBDELIXRegistry.LocalMachine32;
            }
            else {
              currentUser = OBDELIXRegistry.CurrentUser64;
              classesRoot = OBDELIXRegistry.ClassesRoot64;
              classesRootAlt = OBDELIXRegistry.LocalMachine64;
            }
          }
          else {
            if (is32on64) {
              currentUser = OBDELIXRegistry.CurrentUser32;
              classesRootAlt = OBDELIXRegistry.LocalMachine32;
              classesRoot = OBDELIXRegistry.CurrentUser32.OpenSubKey(@"Software\Classes", true);
            }
            else {
              currentUser = OBDELIXRegistry.CurrentUser64;
              classesRootAlt = OBDELIXRegistry.LocalMachine64;
              classesRoot = OBDELIXRegistry.CurrentUser64.OpenSubKey(@"Software\Classes", true);
            }
          }
          // The loop runs at most twice: a second pass happens only in dual mode, after the keys
          // are swapped to the other platform view.
          bool regTry2 = false;
          do {
            using (OBDELIXRegistryKey OBDELIXRegistryKey =
              classesRoot.OpenSubKey(@"CLSID\{" + guid + "}", true)) {
              if (OBDELIXRegistryKey != null) {
                Utilities.SetInprocServer(OBDELIXRegistryKey, t, "{28BC6F38-ECB1-4B54-B3F3-BFC87E75CAC2}", string.Empty, is32on64, null);
              }
            }
            // Logging happens only while the type name is absent from the check list, so repeated
            // Register calls in one process log only the first time. Both dual-mode passes still
            // log, because the name is added after the loop.
            if (!RegistrationChecker.RegistrationCheckList.ContainsKey(t.FullName)) {
              object key_value;
              string regKey = @"CLSID\{" + guid + "}" + @"\InprocServer32";
              string res1 = Utilities.IsRegistryKeyWritten(classesRoot, regKey, string.Empty, out key_value);
              string myArch = classesRoot.TargetRegistryHive == OBDELIXTargetRegistryHive.trh64Bits ? "64" : "32";
              string regKeyLocation = classesRoot.BaseKeyName + "\\" + regKey;
              if (!String.IsNullOrEmpty(res1)) {
                // A non-empty default value on InprocServer32 counts as success; an existing key
                // with an empty value gets its own message.
                if (key_value is string && !String.IsNullOrEmpty((string) key_value)) {
                  WriteToLog(String.Format("{0} bits. The '{1}' registry key was created successfully for the '{2}' class: {3}", myArch, regKeyLocation, t.FullName, key_value));
                }
                else {
                  WriteToLog(String.Format("{0} bits. The default value of the '{1}' registry key was not set for the '{2}' class.", myArch, regKeyLocation, t.FullName));
                }
              }
              else {
                WriteToLog(String.Format("{0} bits. The '{1}' registry key was not created for the '{2}' class.", myArch, regKeyLocation, t.FullName));
              }
            }
            // Registers the type for the opposite bitness, then swaps all three keys so the next
            // pass writes and checks that view.
            if (dualMode && !regTry2) {
              regTry2 = true;
              if (classesRoot.TargetRegistryHive == OBDELIXTargetRegistryHive.trh64Bits) {
                Utilities.Instance.RegisterType(t, true, createdNew, Projects.Common.OBDELIXTargetRegistryHive.trh32Bits, false, null);
              }
              else {
                Utilities.Instance.RegisterType(t, true, createdNew, Projects.Common.OBDELIXTargetRegistryHive.trh64Bits, false, null);
              }
              if (classesRoot != null) classesRoot.SwapPlatform();
              if (classesRootAlt != null) classesRootAlt.SwapPlatform();
              if (currentUser != null) currentUser.SwapPlatform();
            }
            else {
              regTry2 = false;
            }
          } while (regTry2);

          // Records the type name so later Register calls in this process skip the logging block.
          RegistrationChecker.IsRegistered(t.FullName, null);
        }
      }
      finally {
        // The keys are disposed even when registration throws, because they were opened or
        // assigned within this method.
        if (classesRoot != null) {
          classesRoot.Dispose();
        }
        if (classesRootAlt != null) {
          classesRootAlt.Dispose();
        }
        if (currentUser != null) {
          currentUser.Dispose();
        }
      }
    }
    #endregion

    #region RegistrationChecker
    /// <summary>
    /// Keeps a per-process table of type names. IsRegistered adds a name and returns false on its
    /// first call, then true; GetInstance returns the object stored with a name, or null when the
    /// name is absent.
    /// </summary>
    private static class RegistrationChecker {
      public static bool IsRegistered(string typeName, object instance) {
        if (RegistrationCheckList.ContainsKey(typeName)) {
          return true;
        }
        else {
          RegistrationCheckList.Add(typeName, instance);
          return false;
        }
      }
      public static object GetInstance(string typeName) {
        if (RegistrationCheckList.ContainsKey(typeName)) {
          return RegistrationCheckList[typeName];
        }
        else {
          return null;
        }
      }
      public static Hashtable RegistrationCheckList = new Hashtable();
    }
    #endregion
  }
  #endregion
}
