/*
 * Embeds a language transform (.mst) into a Windows Installer database (.msi) as a named
 * substorage, and updates the database's Template summary property so it lists that transform's
 * language. Main parses the arguments and decides whether to attach to the shell's console or
 * allocate a new one. It takes the language code from the transform's file name, then calls
 * msi.dll in a fixed order: open the database, read and rewrite Template, persist the summary
 * information, insert the substorage through a view on _Storages, and commit. Expected failures
 * are raised as ApplicationException and reported briefly, other exceptions with a stack trace,
 * and the exit code is 0 or 1.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace VDWTool {

	/// <summary>
	/// Holds the constants, msi.dll and console interop declarations, and the single entry point;
	/// nothing here keeps state between calls.
	/// </summary>
	static class Program {

    /// <summary>
    /// SUCCESS and FAILURE are what Main returns, so they become the process exit code seen by a
    /// calling script.
    /// </summary>
    internal const short FAILURE = 1;
    /// <summary>
    /// Passed to MsiViewModify: assign inserts the row, or replaces an existing row with the same
    /// primary key, so running twice with the same transform name overwrites the earlier substorage
    /// instead of failing.
    /// </summary>
    internal const short MSIMODIFY_ASSIGN = 3;
    internal const short SUCCESS = 0;

		/// <summary>
		/// Main sets Transforms only when both an .msi and an .mst path were given; every other
		/// combination throws before the mode is checked.
		/// </summary>
		private enum Mode {
			Unknown = 0,
			Transforms = 1
		}

    /// <summary>
    /// Property IDs of the summary information stream; only Template is read and written here.
    /// </summary>
    internal enum SummaryInformationStreamProperty {
      Codepage = 1,
      Title = 2,
      Subject = 3,
      Author = 4,
      Keywords = 5,
      Comments = 6,
      Template = 7,
      LastSavedBy = 8,
      RevisionNumber = 9,
      LastPrinted = 11,
      CreateTime = 12,
      LastSaveTime = 13,
      PageCount = 14,
      WordCount = 15,
      CharacterCount = 16,
      CreatingApplication = 18,
      Security = 19
    }

    /// <summary>
    /// The type code that MsiSummaryInfoGetProperty reports; Main passes the value it read back
    /// unchanged when writing Template.
    /// </summary>
    internal enum VariantType : uint {
      Empty = 0,
      Null = 1,
      I2 = 2,
      I4 = 3,
      R4 = 4,
      R8 = 5,
      Currency = 6,
      Date = 7,
      BStr = 8,
      Error = 10,
      Bool = 11,
      Variant = 12,
      Decimal = 14,
      I1 = 16,
      UI1 = 17,
      UI2 = 18,
      UI4 = 19,
      I8 = 20,
      UI8 = 21,
      Int = 22,
      UInt = 23,
      LPStr = 30,
      LPWStr = 31,
      Filetime = 64,
      Blob = 65,
      Stream = 66,
      Storage = 67,
      StreamObject = 68,
      StoredObject = 69,
      BlobObject = 70,
      ClipFormat = 71,
      CLSID = 72,
      Vector = 0x1000,
      Array = 0x2000,
      ByRef = 0x4000,
      TypeMask = 0xfff
    }
	
    [DllImport("msi.dll", EntryPoint = "MsiCloseHandle", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiCloseHandle(IntPtr hAny);

    [DllImport("msi.dll", EntryPoint = "MsiCreateRecord", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static IntPtr MsiCreateRecord(uint cParams);

    [DllImport("msi.dll", EntryPoint = "MsiDatabaseCommit", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiDatabaseCommit(IntPtr hDatabase);

    [DllImport("msi.dll", EntryPoint = "MsiDatabaseOpenViewW", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, ref IntPtr phView);

    [DllImport("msi.dll", EntryPoint = "MsiOpenDatabaseW", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, ref IntPtr phdatabase);

    [DllImport("msi.dll", EntryPoint = "MsiRecordSetStreamW", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiRecordSetStream(IntPtr hRecord, uint iField, string szFilePath);

    [DllImport("msi.dll", EntryPoint = "MsiRecordSetStringW", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

    [DllImport("msi.dll", EntryPoint = "MsiViewExecute", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

    [DllImport("msi.dll", EntryPoint = "MsiViewModify", ExactSpelling = true, CharSet = CharSet.Unicode)]
    extern static uint MsiViewModify(IntPtr hView, int eModifyMode, IntPtr hRecord);

    /// <summary>
    /// updateCount is the most properties the handle may change before it is persisted; Main passes
    /// 1 because only Template is written.
    /// </summary>
    [DllImport("msi.dll", EntryPoint = "MsiGetSummaryInformation", CharSet = CharSet.Auto)]
    static extern uint MsiGetSummaryInformation(IntPtr install, string path, uint updateCount, out IntPtr summaryInfo);

    [DllImport("msi.dll", EntryPoint = "MsiSummaryInfoGetProperty", CharSet = CharSet.Auto)]
    static extern uint MsiSummaryInfoGetProperty(IntPtr summaryInfo, uint id, out VariantType type, out int intValue, out FILETIME fileTime, string value, ref int valueSize);
    
    [DllImport("msi.dll", EntryPoint = "MsiSummaryInfoGetProperty", CharSet = CharSet.Auto)]
    static extern uint MsiSummaryInfoGetProperty(IntPtr summaryInfo, uint id, out VariantType type, out int intValue, out FILETIME fileTime, StringBuilder value, ref int valueSize);

    [DllImport("msi.dll", EntryPoint = "MsiSummaryInfoSetProperty", CharSet = CharSet.Auto)]
    static extern uint MsiSummaryInfoSetProperty(IntPtr summaryInfo, uint id, VariantType type, int intValue, ref FILETIME fileTime, string value);
    
    [DllImport("msi.dll", EntryPoint = "MsiSummaryInfoSetProperty", CharSet = CharSet.Auto)]
    static extern uint MsiSummaryInfoSetProperty(IntPtr summaryInfo, uint id, VariantType type, int intValue, ref FILETIME fileTime, StringBuilder value);

    [DllImport("msi.dll", EntryPoint = "MsiSummaryInfoPersist", CharSet = CharSet.Auto)]
    static extern uint MsiSummaryInfoPersist(IntPtr summaryInfo);

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool AllocConsole();

    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool FreeConsole();
    
    [DllImport("kernel32", SetLastError = true)]
    static extern bool AttachConsole(int dwProcessId);

    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();
    
    [DllImport("user32.dll", SetLastError = true)]
    static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

    /// <summary>
    /// Cheap pre-filter for IsFilePath that needs a directory separator or a dot: "sub\a.mst" and
    /// "de-DE.mst" pass, while "-nologo" and "?" do not.
    /// </summary>
    private static bool IsPath(string path) {
      if (string.IsNullOrEmpty(path)) {
        return false;
      }
      return (path.IndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar, '.' }) >= 0);
    }

    /// <summary>
    /// Only the IsFile flag of the built Uri is used, never the Uri itself; an argument that parses
    /// as neither an absolute nor a current-directory-relative file Uri counts as "not a file" and
    /// is ignored by Main.
    /// </summary>
    private static bool IsFilePath(string path) {
      System.Uri uri = null;
      if (IsPath(path)) {
        try {
          if (System.Uri.TryCreate(path, UriKind.Absolute, out uri) && (uri != null)) {
            return uri.IsFile;
          }
        }
        catch { }
        try {
          // Relative fallback: "de-DE.mst" fails the absolute parse, so it is resolved against the
          // current directory, which yields a file Uri and returns true.
          if (System.Uri.TryCreate(new System.Uri(System.IO.Directory.GetCurrentDirectory()), path, out uri) && (uri != null)) {
            return uri.IsFile;
          }
        }
        catch { }
      }
      return false;
    }

    /// <summary>
    /// The version comes from the running assembly and is printed with all four parts.
    /// </summary>
    private static void ShowLogo() {
      System.Console.WriteLine("Designer for Visual Studio WiX Setup Projects Utility version {0}",
        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4));
      System.Console.WriteLine("Copyright (c) Northwind Utilities. All rights reserved.");      
    }

		[STAThread]
    static int Main(string[] args) {

      bool noLogo = false;
      bool noConsole = false;
      bool showHelp = false;

      string lcid = string.Empty;
			string msiFilePath = string.Empty;
      string mstFilePath = string.Empty;

      Mode workingMode = Mode.Unknown;
      
      bool consoleAllocated = false;

      try {
        int foreGroundWindowProcessId;
        // When the foreground window belongs to cmd, the tool attaches to that console so output
        // shows in the shell; noConsole then stops a second console from being allocated.
        GetWindowThreadProcessId(GetForegroundWindow(), out foreGroundWindowProcessId);
        var parent = System.Diagnostics.Process.GetProcessById(foreGroundWindowProcessId);
        if ((parent.ProcessName == "cmd") && AttachConsole(parent.Id)) {
          noConsole = true;
        }

        if (args.Length < 1) {
          throw new ApplicationException("Wrong number of arguments.");
        }
        
        // Later arguments override earlier ones of the same extension, and files with any other
        // extension are ignored silently.
        foreach (var itemRef in args) {
          var item = itemRef.Trim();
          if (!string.IsNullOrEmpty(item)) {
            // Help stops the scan and clears noConsole, so a console is requested even under
            // -noconsole; if already attached to cmd, AllocConsole fails and consoleAllocated
            // stays false, which skips the key prompt.
            if (item.Equals("-help", StringComparison.OrdinalIgnoreCase) ||
                (item == "-?") || (item == "/?") || (item == "?") ||
                item.Equals("-h", StringComparison.OrdinalIgnoreCase)) {
              noLogo = false;
              showHelp = true;
              noConsole = false;
              break;
            } else if (item.Equals("-nologo", StringComparison.OrdinalIgnoreCase)) {
              noLogo = true;
            } else if (item.Equals("-noconsole", StringComparison.OrdinalIgnoreCase)) {
              noConsole = true;
            } else if (IsFilePath(item)) {
              if (System.IO.Path.GetExtension(item).ToLower() == ".msi") {
                msiFilePath = item;
              } else if (System.IO.Path.GetExtension(item).ToLower() == ".mst") {
                mstFilePath = item;
              }
            } 
          }
        }

        // consoleAllocated records only a console created here, so the key prompt and FreeConsole
        // apply to it and not to an attached shell console.
        if ((!noConsole) && AllocConsole()) {
          consoleAllocated = true;
        }

        if (!noLogo) {
          // Marks the logo as shown so the catch blocks do not print it a second time.
          noLogo = true;
          ShowLogo();
        }

        if (showHelp) {
          System.Console.WriteLine("\r\nUsage: vdwtool.exe \"<msi file path>\" \"<mst file path>\"");

          if (consoleAllocated) {
            System.Console.WriteLine("\r\nPress any key to continue...");
            System.Console.ReadKey();
          }
          return SUCCESS;
        }

        // Both paths are made absolute against the current directory before use, because msi.dll
        // receives them as plain strings.
        if (!string.IsNullOrEmpty(msiFilePath) && !string.IsNullOrEmpty(mstFilePath)) {
          workingMode = Mode.Transforms;

          var currentDir = System.IO.Directory.GetCurrentDirectory();
          if (!System.IO.Path.IsPathRooted(msiFilePath)) {
            msiFilePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(currentDir, msiFilePath));
          }
          if (!System.IO.Path.IsPathRooted(mstFilePath)) {
            mstFilePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(currentDir, mstFilePath));
          }
          // The transform's file name must be a culture name: "de-DE.mst" gives LCID 1031, stored
          // as "1031" and used as the substorage name; an unknown name throws a culture exception,
          // reported by the general catch with a stack trace.
          lcid = System.Globalization.CultureInfo.GetCultureInfo(System.IO.Path.GetFileNameWithoutExtension(mstFilePath)).LCID.ToString();
        } else {
          throw new ApplicationException("Unknown arguments.");
        }

        // Reaching this point means both paths were set, so this branch always runs.
        if (workingMode == Mode.Transforms) {
          if (!System.IO.File.Exists(msiFilePath)) {
            throw new ApplicationException(string.Format("MSI file \"{0}\" cannot be found",
              msiFilePath));
          }
          if (!System.IO.File.Exists(mstFilePath)) {
            throw new ApplicationException(string.Format("MST file \"{0}\" cannot be found",
              mstFilePath));
          }

          var dbPath = IntPtr.Zero;
          // Open mode passed straight to MsiOpenDatabase; changes made later reach the file only
          // through MsiDatabaseCommit at the end.
          var persist = new IntPtr(1);

          string storageName = lcid;
          var dbView = IntPtr.Zero;
          var summaryInfo = IntPtr.Zero;

          int intValueRef = 0;
          int bufferSize = 0;

          VariantType cType = VariantType.Empty;
          StringBuilder oBuffer = new StringBuilder(256);
          FILETIME fileTimeRef = new FILETIME();

          oBuffer.Length = 0;
          // Buffer starts empty with bufferSize set to its 256-character capacity; a longer
          // Template value makes the read return nonzero and is reported as a read error.
          bufferSize = oBuffer.Capacity;
          
          try {

            if (MsiOpenDatabase(msiFilePath, persist, ref dbPath) != 0) {
              throw new ApplicationException("Error opening database file");
            }

            // A null path with the open database handle makes the summary information come from
            // that database, so persisting it belongs to the same commit.
            if (MsiGetSummaryInformation(dbPath, null, 1, out summaryInfo) != 0) {
              throw new ApplicationException("Error opening the summary table");
            }

            if (MsiSummaryInfoGetProperty(
              summaryInfo, (uint)SummaryInformationStreamProperty.Template,
              out cType, out intValueRef, out fileTimeRef, oBuffer, ref bufferSize) != 0) {
              throw new ApplicationException("Error reading the 'Template' property of the summary table");
            }

            // Generate languageID string (for the tempalate property of the summary information stream)
            string templatePlatform = string.Empty;
            var languageIDs = new System.Collections.Generic.List<int>();

            // Template has the form "platform;id,id,...": for "Intel;1033" the split gives
            // templatePlatform "Intel" and langID "1033"; without a semicolon, the whole value is
            // treated as the language list and no platform is added back.
            string langID = oBuffer.Length > 0 ? oBuffer.ToString() : string.Empty;
            
            if (langID.Contains(";")) {
              templatePlatform = langID.Substring(0, langID.IndexOf(";"));
              langID = langID.Substring(langID.IndexOf(";") + 1);
            }

            if (!string.IsNullOrEmpty(langID)) {
              // Non-numeric entries are skipped, and 0 and 1033 are dropped here because the
              // rebuilt string adds them itself at fixed places.
              foreach (var iLang in langID.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)) {
                int langCode;
                if (int.TryParse(iLang, out langCode)) {
                  if ((langCode != 0) && (langCode != 1033)) {
                    languageIDs.Add(langCode);
                  }
                }
              }
            }

            // Translated MST file
            var translatedMstCode = System.Globalization.CultureInfo.GetCultureInfo(System.IO.Path.GetFileNameWithoutExtension(mstFilePath)).LCID;
            // The transform's language is added only if not already listed, so re-running with the
            // same transform leaves Template unchanged.
            if ((translatedMstCode != 0) && (translatedMstCode != 1033)) {
              if (!languageIDs.Contains(translatedMstCode)) {
                languageIDs.Add(translatedMstCode);
              }
            }

            // Default language is always on the first position in the list
            langID = "1033";

            if (languageIDs.Count > 0) {
              foreach (var iLang in languageIDs) {
                langID += "," + iLang.ToString();
              };
            }
            // Worked example: old "Intel;1033" plus "de-DE.mst" gives the list [1031], then
            // "1033,1031,0", then "Intel;1033,1031,0" after the platform prefix.
            langID += ",0";
            
            // Add the template platform info (eg. Intel;1033)
            if (!string.IsNullOrEmpty(templatePlatform)) {
              langID = templatePlatform + ";" + langID;
            }

            // Next step is to modifiy the template property, because it defines what languages shoud be installed
            oBuffer.Length = 0;
            oBuffer.Append(langID);

            // Writes Template back using the type code and the integer and time values returned by
            // the read.
            if (MsiSummaryInfoSetProperty(
              summaryInfo, (uint)SummaryInformationStreamProperty.Template,
              cType, intValueRef, ref fileTimeRef, oBuffer) != 0) {
              throw new ApplicationException("Error modifying the 'Template' property of the summary table");
            }
            
            // Save the summary information stream <IMPORTANT: Without this step we will get an "Error while committing the database">
            if (MsiSummaryInfoPersist(summaryInfo) != 0) {
              throw new ApplicationException("Error writing changes to the summary table");
            }

            // Open view for transform
            if (MsiDatabaseOpenView(dbPath, "SELECT `Name`,`Data` FROM _Storages", ref dbView) != 0) {
              throw new ApplicationException("Error opening view for database file");
            }

            // Create record (2 => we have two fields)
            var record = IntPtr.Zero;
            // The record handle holds the row to be assigned: the LCID string as the storage name,
            // and the transform file as its content.
            if ((record = MsiCreateRecord(2)) == IntPtr.Zero) {
              throw new ApplicationException("Error while creating new record");
            }

            // Set substorage name (based on language identifier)
            if (MsiRecordSetString(record, 1, storageName) != 0) {
              throw new ApplicationException("Error while setting substorage name");
            }

            // Set storage path
            if (MsiRecordSetStream(record, 2, mstFilePath) != 0) {
              throw new ApplicationException("Error while storing the substorage");
            }

            // Insert substorage and add the virtual languages, summary information... into the database
            if (MsiViewExecute(dbView, record) != 0) {
              throw new ApplicationException("Error while executing the view");
            }

            // Commit changes made
            if (MsiViewModify(dbView, MSIMODIFY_ASSIGN, record) != 0) {
              throw new ApplicationException("Error while modifying the view");
            }
            // Without this commit, none of the changes (summary property or substorage) is kept in
            // the .msi.
            if (MsiDatabaseCommit(dbPath) != 0) {
              throw new ApplicationException("Error while committing the database");
            }
          } finally {
            // Closes the view before the database, whether or not an earlier step threw.
            if (dbView != IntPtr.Zero) MsiCloseHandle(dbView);
            if (dbPath != IntPtr.Zero) MsiCloseHandle(dbPath);
          }
        }
      } catch (ApplicationException aeError) {

        // Ensures there is somewhere to write the error: a console is allocated unless one already
        // exists or the tool is attached to cmd.
        if ((!consoleAllocated) && (!noConsole) && AllocConsole()) {
          consoleAllocated = true;
        }

        if (!noLogo) {
          ShowLogo();
        }

        // Expected failures print only their message to standard error.
        System.Console.Error.WriteLine("\r\nVDWTool error: {0}", aeError.Message);

        if (consoleAllocated) {
          System.Console.WriteLine("\r\nPress any key to continue...");
          System.Console.ReadKey();
        }
        return FAILURE;
      } catch (Exception error) {

        if ((!consoleAllocated) && (!noConsole) && AllocConsole()) {
          consoleAllocated = true;
        }

        if (!noLogo) {
          ShowLogo();
        }

        System.Console.Error.WriteLine("\r\nVDWTool error: {0}\r\n\r\nStack Trace:\r\n{1}",
          error.Message, error.StackTrace);

        if (consoleAllocated) {
          System.Console.WriteLine("\r\nPress any key to continue...");
          System.Console.ReadKey();
        }
        return FAILURE;
      } finally {
        // Runs after every return above, freeing only a console this process allocated.
        if (consoleAllocated) {
          FreeConsole();
        }
      }

      return SUCCESS;
		}
	}
}
