/*
 * A command-line post-build tool that edits a Windows Installer package or a DLL, chosen by the
 * file extension of the first argument. For an .msi it runs up to three separate edits on one
 * transacted database handle: it hides the AllUsers controls on FolderForm, it sets a
 * summary-information flag when /uac=off is given, and it clears the no-impersonate bit on custom
 * actions that come from adxloader64.dll. Each edit has its own try/catch, so a failure is printed
 * and the next edit still runs, and each edit commits only when it changed something. For a .dll
 * with /productversion= it rewrites the ProductVersion string and the fixed product version in the
 * version resource and writes the resource back with the resource-update API. GetSourceFile serves
 * the custom-action step by mapping a File table key to its file name.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;

namespace ObroVik.Deployment.Vista
{
    /// <summary>
    /// Holds the whole tool; Main parses switches and edits the file, and GetSourceFile looks up
    /// File table rows for it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Culture used for every case-insensitive name match, so table names and actions compare
        /// the same way whatever the machine's culture is.
        /// </summary>
        private static System.Globalization.CultureInfo wizardLocalization = CultureInfo.InvariantCulture;
        /// <summary>
        /// The Windows Installer custom-action type bit for "no impersonate"; the CustomAction step
        /// clears it from the Type column.
        /// </summary>
        private const uint NoImpersonateAttribute = 2048;
        /// <summary>
        /// Strips a certificate from an open PE file; it is called with index 0 before the version
        /// resource is rewritten, since the signature would no longer match the changed file.
        /// </summary>
        [DllImport("Imagehlp.dll ")]
        static extern bool ImageRemoveCertificate(IntPtr handle, Int32 index);

        /// <summary>
        /// Returns the byte size needed for a file's version block, or 0 when there is none; the
        /// path is marshalled as an ANSI string.
        /// </summary>
        [DllImport("version.dll", CharSet = CharSet.Ansi)]
        private static extern uint GetFileVersionInfoSize([MarshalAs(UnmanagedType.LPStr)] string lptstrFilename, out uint lpdwHandle);
        /// <summary>
        /// Fills the caller's buffer of dwLen bytes with the file's version block; the buffer comes
        /// from Marshal.AllocHGlobal in Main.
        /// </summary>
        [DllImport("version.dll", CharSet = CharSet.Ansi)]
        private static extern bool GetFileVersionInfo([MarshalAs(UnmanagedType.LPStr)] string lptstrFilename, uint dwHandle, uint dwLen, IntPtr lpData);
        /// <summary>
        /// Looks up a value inside a loaded version block and returns a pointer into that same
        /// block, so writes through the pointer change the block that is later written back.
        /// </summary>
        [DllImport("version.dll", CharSet = CharSet.Auto)]
        private static extern bool VerQueryValue(IntPtr pBlock, [MarshalAs(UnmanagedType.LPWStr)]string lpSubBlock, out IntPtr lplpBuffer, out uint puLen);
        /// <summary>
        /// Opens the file for resource updates; false keeps the existing resources, so only the
        /// entry passed to UpdateResource is replaced.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr BeginUpdateResource(string pFileName, bool bDeleteExistingResources);
        /// <summary>
        /// Queues a replacement for one resource, picked by type, ID and language, with cbData
        /// bytes taken from lpData.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool UpdateResource(IntPtr hUpdate, IntPtr lpType, IntPtr lpID, ushort wLanguage, IntPtr lpData, uint cbData);
        /// <summary>
        /// Writes the queued resource changes to the file when fDiscard is false.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool EndUpdateResource(IntPtr hUpdate, bool fDiscard);
        [DllImport("kernel32.dll")]
        static extern uint GetLastError();

        /// <summary>
        /// Case-insensitive comparison with the invariant culture; true only when string.Compare
        /// returns 0, so two nulls match but a null never matches a non-null string.
        /// </summary>
        private static bool CompareOBDELIXStrings(string str1, string str2)
        {
            if (string.Compare(str1, str2, true, wizardLocalization) == 0)
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// The first argument must be the target file path; switches may appear anywhere, and every
        /// argument, the path included, is checked against the switch prefixes. Any exception that
        /// reaches the outer catch is printed with an "Error:" prefix, and the database handle is
        /// closed in the finally.
        /// </summary>
        static void Main(string[] args)
        {
            // Handles are declared before the try so the finally blocks can close any that were
            // opened.
            IntPtr hDatabaseHandle = IntPtr.Zero;
            IntPtr hViewHandle = IntPtr.Zero;
            IntPtr hSummaryHandle = IntPtr.Zero;

            // Everything runs inside this try, so errors such as a missing file or a bad version
            // number end as one printed line, not a crash.
            try
            {
                // Defaults: the UAC edit is off, the run-as-invoker edit is on, and no version
                // change happens unless /productversion= supplies a value.
                Boolean disableUAC = false;
                Boolean runInvokerReg = true;
                String productVersion = String.Empty;
                // IndexOf(...) == 0 makes each switch a case-insensitive prefix match, so
                // "/UAC=OFF" and "/uac=offXYZ" both set disableUAC.
                foreach (string arg in args)
                {
                    if (arg.ToLowerInvariant().IndexOf("/uac=off") == 0)
                    {
                        disableUAC = true;
                        continue;
                    }
                    if (arg.ToLowerInvariant().IndexOf("/runactionsasinvoker=false") == 0)
                    {
                        runInvokerReg = false;
                        continue;
                    }
                    if (arg.ToLowerInvariant().IndexOf("/productversion=") == 0)
                    {
                        productVersion = arg.ToLowerInvariant().Replace("/productversion=", string.Empty);
                        productVersion = productVersion.Replace("\"", string.Empty);
                        continue;
                    }
                }
                
                // args[0] is the target path even when switches are also given.
                if (File.Exists(args[0]))
                {
                    string filePath = args[0];
                    string ext = Path.GetExtension(filePath).ToLowerInvariant();
                    // The extension is lowercased, so .MSI and .Msi are handled here too.
                    if (ext == ".msi")
                    {
                        // Transact mode keeps changes pending until MsiDatabaseCommit; each edit
                        // below commits on its own.
                        if (MsiInterop.MsiOpenDatabase(args[0], MsiDbPersistMode.Transact, out hDatabaseHandle) == 0)
                        {
                            UInt32 cchValueBuf = 0;
                            bool bHideADM = false;
                            IntPtr hRec = IntPtr.Zero;
                            // Both 1024-byte buffers are reused for every row read below, and
                            // controlValue is reused again in the CustomAction step.
                            StringBuilder controlValue = new StringBuilder(1024);
                            StringBuilder actionValue = new StringBuilder(1024);

                            try
                            {
                                // Only FolderForm rows are read. Column 1 is the control, column 2
                                // the action and column 3 the condition. Column 4, the dialog, is
                                // read only because the replace needs all of the table's keys.
                                string sqlControlCondition = "SELECT `Control_`, `Action`, `Condition`, `Dialog_` FROM `ControlCondition` WHERE `Dialog_`='FolderForm'";
                                // A return of 0 means success in each Msi call, so each failed
                                // step below turns into an ApplicationException with its own
                                // message.
                                if (MsiInterop.MsiDatabaseOpenView(hDatabaseHandle, sqlControlCondition, out hViewHandle) == 0)
                                {
                                    if (MsiInterop.MsiViewExecute(hViewHandle, IntPtr.Zero) == 0)
                                    {
                                        // The first fetch must succeed; after that the loop stops
                                        // when the fetch leaves hRec as zero, i.e. when there are
                                        // no more rows.
                                        if (MsiInterop.MsiViewFetch(hViewHandle, ref hRec) == 0)
                                        {
                                            // For every FolderForm row whose control is
                                            // AllUsersRadioGroup or AllUsersText, a Show row gets
                                            // condition "0" so it never fires and a Hide row gets
                                            // condition "1" so it always fires, which leaves both
                                            // controls hidden.
                                            while (hRec != IntPtr.Zero)
                                            {
                                                // The count passed in is the buffer's capacity in
                                                // characters, 1024 / 2 = 512, and the call writes
                                                // back the length it read, so it is set again for
                                                // each row.
                                                cchValueBuf = 1024 / (uint)Marshal.SizeOf(typeof(char));
                                                if (MsiInterop.MsiRecordGetString(hRec, 1, controlValue, ref cchValueBuf) == 0)
                                                {
                                                    string s = controlValue.ToString();
                                                    // Only two control names are acted on; rows for
                                                    // other FolderForm controls are fetched and skipped.
                                                    if (CompareOBDELIXStrings(s, "AllUsersRadioGroup"))
                                                    {
                                                        // The action, column 2, decides which condition
                                                        // value is written.
                                                        if (MsiInterop.MsiRecordGetString(hRec, 2, actionValue, ref cchValueBuf) == 0)
                                                        {
                                                            s = actionValue.ToString();
                                                            if (CompareOBDELIXStrings(s, "Show"))
                                                            {
                                                                // The edited record replaces the row in place;
                                                                // bHideADM records that something changed so a
                                                                // commit follows.
                                                                if (MsiInterop.MsiRecordSetString(hRec, 3, "0") == 0)
                                                                    if (MsiInterop.MsiViewModify(hViewHandle, MsiModify.Replace, hRec) == 0)
                                                                        bHideADM = true;
                                                            }
                                                            else if (CompareOBDELIXStrings(s, "Hide"))
                                                            {
                                                                // A Hide row with condition "1" is always applied,
                                                                // so the control stays hidden.
                                                                if (MsiInterop.MsiRecordSetString(hRec, 3, "1") == 0)
                                                                    if (MsiInterop.MsiViewModify(hViewHandle, MsiModify.Replace, hRec) == 0)
                                                                        bHideADM = true;
                                                            }
                                                        }
                                                    }
                                                    else if (CompareOBDELIXStrings(s, "AllUsersText"))
                                                    {
                                                        // Same Show/Hide handling as for the radio group,
                                                        // applied to the text control.
                                                        if (MsiInterop.MsiRecordGetString(hRec, 2, actionValue, ref cchValueBuf) == 0)
                                                        {
                                                            s = actionValue.ToString();
                                                            if (CompareOBDELIXStrings(s, "Show"))
                                                            {
                                                                if (MsiInterop.MsiRecordSetString(hRec, 3, "0") == 0)
                                                                    if (MsiInterop.MsiViewModify(hViewHandle, MsiModify.Replace, hRec) == 0)
                                                                        bHideADM = true;
                                                            }
                                                            else if (CompareOBDELIXStrings(s, "Hide"))
                                                            {
                                                                if (MsiInterop.MsiRecordSetString(hRec, 3, "1") == 0)
                                                                    if (MsiInterop.MsiViewModify(hViewHandle, MsiModify.Replace, hRec) == 0)
                                                                        bHideADM = true;
                                                            }
                                                        }
                                                    }
                                                }
                                                // The fetch result is not checked here; loop end is
                                                // decided by hRec alone.
                                                MsiInterop.MsiViewFetch(hViewHandle, ref hRec);
                                            }
                                            // The commit runs only if at least one row was
                                            // replaced, so an unchanged package is not written.
                                            if (bHideADM)
                                            {
                                                // The view is closed and zeroed before the commit,
                                                // so the finally below does not close it a second
                                                // time.
                                                MsiInterop.MsiViewClose(hViewHandle);
                                                hViewHandle = IntPtr.Zero;
                                                // On success a confirmation line is printed; a
                                                // failed commit becomes an exception for this step's
                                                // catch.
                                                if (MsiInterop.MsiDatabaseCommit(hDatabaseHandle) == 0)
                                                    Console.WriteLine("Disable AllUsers Group action: The AllUsers group will not be shown in the 'Installation Folder' dialog.");
                                                else
                                                    throw new ApplicationException("Can't save changes to the database.");
                                            }
                                        }
                                        else
                                            throw new ApplicationException("Can't read the ControlCondition view.");
                                    }
                                    else
                                        throw new ApplicationException("Can't execute the ControlCondition view.");
                                }
                                else
                                    throw new ApplicationException("Can't open the ControlCondition view.");
                            }
                            catch (Exception ex)
                            {
                                // The failure is printed and execution moves on to the UAC step
                                // with the database still open.
                                Console.WriteLine("Disable AllUsers Group action: The action failed. " + ex.Message);
                            }
                            finally
                            {
                                // Closes the view only if it is still open, i.e. when the commit
                                // path above did not already close it.
                                if (hViewHandle != IntPtr.Zero)
                                    MsiInterop.MsiViewClose(hViewHandle);
                            }

                            // The UAC step runs only when /uac=off was given.
                            try
                            {
                                if (disableUAC)
                                {
                                    // The empty string and update count 1 open the summary stream
                                    // of the already open database, with room to change one
                                    // property.
                                    if (MsiInterop.MsiGetSummaryInformation(hDatabaseHandle, "", 1, out hSummaryHandle) == 0)
                                    {
                                        // Output slots for the summary property read; the string
                                        // buffer has length 0, which is enough for the integer
                                        // property read here.
                                        Int32 dataType = 0, cchSummaryBuf = 0;
                                        string strValueBuf = String.Empty;
                                        VariantType lpValue = VariantType.Empty;
                                        FILETIME pftValue = new FILETIME();

                                        // Property 15 of the summary stream is read; the integer
                                        // value comes back in dataType as this wrapper orders its
                                        // parameters.
                                        if (MsiInterop.MsiSummaryInfoGetProperty(hSummaryHandle, 15, out lpValue, out dataType, out pftValue, strValueBuf, ref cchSummaryBuf) == 0)
                                        {
                                            // OR keeps the other flag bits and sets bit 8, e.g. 2
                                            // becomes 10, and a value already holding 8 stays the
                                            // same.
                                            dataType |= 8; //enable Disable UAC option
                                            // The same property ID is written back with the
                                            // changed integer; null is passed for the string
                                            // value.
                                            if (MsiInterop.MsiSummaryInfoSetProperty(hSummaryHandle, 15, lpValue, dataType, ref pftValue, null) == 0)
                                            {
                                                // Persist writes the summary stream into the
                                                // database, and the commit then saves the database
                                                // itself.
                                                if (MsiInterop.MsiSummaryInfoPersist(hSummaryHandle) == 0)
                                                {
                                                    if (MsiInterop.MsiDatabaseCommit(hDatabaseHandle) == 0)
                                                        Console.WriteLine("Disable UAC action: The UAC popup window will not be shown for the MSI installer.");
                                                    else
                                                        throw new ApplicationException("Can't save changes to the database.");
                                                }
                                                else
                                                {
                                                    throw new ApplicationException("Can't save changes to the summary table.");
                                                }
                                            }
                                        }
                                    }
                                    else
                                        throw new ApplicationException("Can't obtain the summary table handle.");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Disable UAC action: The action failed. " + ex.Message);
                            }
                            finally
                            {
                                if (hSummaryHandle != IntPtr.Zero)
                                    MsiInterop.MsiCloseHandle(hSummaryHandle);
                            }

                            // The run-as-invoker step is on unless /runactionsasinvoker=false was
                            // given.
                            try
                            {
                                if (runInvokerReg)
                                {
                                    // bHideADM is reused here as this step's "something changed"
                                    // flag, and the view handle is reset because the step before
                                    // may have left the old value.
                                    bHideADM = false;
                                    hViewHandle = IntPtr.Zero;
                                    // Every CustomAction row is read; column 2 is Type and column
                                    // 3 is Source.
                                    string sqlCustomAction = "SELECT * FROM `CustomAction`";
                                    if (MsiInterop.MsiDatabaseOpenView(hDatabaseHandle, sqlCustomAction, out hViewHandle) == 0)
                                    {
                                        if (MsiInterop.MsiViewExecute(hViewHandle, IntPtr.Zero) == 0)
                                        {
                                            if (MsiInterop.MsiViewFetch(hViewHandle, ref hRec) == 0)
                                            {
                                                while (hRec != IntPtr.Zero)
                                                {
                                                    // The Type integer is read as unsigned so the bit
                                                    // mask test and clear work on it.
                                                    uint lValue = (uint)MsiInterop.MsiRecordGetInteger(hRec, 2);
                                                    // Only actions that carry the no-impersonate bit are
                                                    // looked at further.
                                                    if ((lValue & NoImpersonateAttribute) > 0)
                                                    {
                                                        // The read count is reset to 512 characters before
                                                        // the Source is read into the shared buffer.
                                                        cchValueBuf = 1024 / (uint)Marshal.SizeOf(typeof(char));
                                                        if (MsiInterop.MsiRecordGetString(hRec, 3, controlValue, ref cchValueBuf) == 0)
                                                        {
                                                            string s = controlValue.ToString();
                                                            if (!string.IsNullOrEmpty(s))
                                                            {                                                                
                                                                // The Source is treated as a File table key and
                                                                // turned into that file's name; an empty result
                                                                // means no File row matched.
                                                                s = GetSourceFile(hDatabaseHandle, s);
                                                                if (!string.IsNullOrEmpty(s))
                                                                {
                                                                    // The name is lowercased and searched for a
                                                                    // substring, so a "short|long" name pair matches
                                                                    // when either part contains adxloader64.dll.
                                                                    s = s.ToLowerInvariant();
                                                                    if (s.IndexOf("adxloader64.dll") >= 0)
                                                                    {
                                                                        // Only the no-impersonate bit is cleared, e.g. Type
                                                                        // 3074 (2048 + 1024 + 2) becomes 1026.
                                                                        lValue &= ~NoImpersonateAttribute;
                                                                        if (MsiInterop.MsiRecordSetInteger(hRec, 2, (int)lValue) == 0)
                                                                            if (MsiInterop.MsiViewModify(hViewHandle, MsiModify.Replace, hRec) == 0)
                                                                                bHideADM = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                    // Moves to the next custom action; the loop ends
                                                    // when hRec comes back zero.
                                                    MsiInterop.MsiViewFetch(hViewHandle, ref hRec);
                                                }
                                                // A commit happens only if at least one custom
                                                // action was changed.
                                                if (bHideADM)
                                                {
                                                    // The view is closed before the commit, and zeroing
                                                    // it stops the finally from closing it again.
                                                    MsiInterop.MsiViewClose(hViewHandle);
                                                    hViewHandle = IntPtr.Zero;
                                                    if (MsiInterop.MsiDatabaseCommit(hDatabaseHandle) == 0)
                                                        Console.WriteLine("Impersonation action: The 'adxregistrator.exe' custom action will be run with the invoker's privileges.");
                                                    else
                                                        throw new ApplicationException("Can't save changes to the database.");
                                                }
                                            }
                                            else
                                                throw new ApplicationException("Can't read the CustomAction view.");
                                        }
                                        else
                                            throw new ApplicationException("Can't execute the CustomAction view.");
                                    }
                                    else
                                        throw new ApplicationException("Can't open the CustomAction view.");
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Run registrator as invoker action: The action failed. " + ex.Message);
                            }
                            finally
                            {
                                // Closes the CustomAction view when it is still open after an
                                // error or a path with no changes.
                                if (hViewHandle != IntPtr.Zero)
                                    MsiInterop.MsiViewClose(hViewHandle);
                            }
                        }
                        else
                            throw new ApplicationException("Can't open '" + Path.GetFileName(args[0]) + "' database.");
                    }
                    else if ((ext == ".dll") && !string.IsNullOrEmpty(productVersion))
                    {
                        // The version block lives in unmanaged memory; the finally frees it on
                        // every path.
                        IntPtr VersionInfo = IntPtr.Zero;//resource
                        IntPtr hUpdate = IntPtr.Zero;
                        try
                        {
                            // patch1..patch4 hold the file's current product version and
                            // ver1..ver4 the requested one; parts that are missing stay 0.
                            UInt32 patch1 = 0;//current version
                            UInt32 patch2 = 0;
                            UInt32 patch3 = 0;
                            UInt32 patch4 = 0;
                            UInt32 ver1 = 0;//new version
                            UInt32 ver2 = 0;
                            UInt32 ver3 = 0;
                            UInt32 ver4 = 0;
                            // A version with one to four dotted parts fills that many fields; with
                            // more than four parts no case matches and all four stay 0. A part
                            // that is not a number makes Convert.ToInt32 throw, and the outer
                            // catch prints it.
                            string[] v1 = productVersion.Split('.');
                            if (v1.Length > 0)
                            {
                                switch (v1.Length)
                                {
                                    case 1:
                                        ver1 = (UInt32)Convert.ToInt32(v1[0]);
                                        break;
                                    case 2:
                                        ver1 = (UInt32)Convert.ToInt32(v1[0]);
                                        ver2 = (UInt32)Convert.ToInt32(v1[1]);
                                        break;
                                    case 3:
                                        ver1 = (UInt32)Convert.ToInt32(v1[0]);
                                        ver2 = (UInt32)Convert.ToInt32(v1[1]);
                                        ver3 = (UInt32)Convert.ToInt32(v1[2]);
                                        break;
                                    case 4:
                                        ver1 = (UInt32)Convert.ToInt32(v1[0]);
                                        ver2 = (UInt32)Convert.ToInt32(v1[1]);
                                        ver3 = (UInt32)Convert.ToInt32(v1[2]);
                                        ver4 = (UInt32)Convert.ToInt32(v1[3]);
                                        break;
                                }

                                // tmp only receives the handle value from the call;
                                // GetFileVersionInfo below is passed 0 in its place.
                                UInt32 tmp = 0;
                                // A size of 0 means the file has no version block, and then
                                // nothing is changed or printed.
                                UInt32 size = GetFileVersionInfoSize(filePath, out tmp);
                                if (size != 0)
                                {
                                    // The size from GetFileVersionInfoSize is the exact buffer
                                    // length GetFileVersionInfo is given below.
                                    VersionInfo = Marshal.AllocHGlobal((int)size);
                                    //load file version information into memory
                                    if (GetFileVersionInfo(filePath, 0, size, VersionInfo))
                                    {
                                        // buffer will point at the first Translation entry, which
                                        // later also supplies the language for UpdateResource.
                                        UInt32 len = 0;
                                        IntPtr buffer = IntPtr.Zero;
                                        //get language of file version information
                                        if (VerQueryValue(VersionInfo, "\\VarFileInfo\\Translation", out buffer, out len))
                                        {
                                            // The first Translation entry is two 16-bit words,
                                            // language then code page, each formatted as four hex
                                            // digits to form the StringFileInfo key, e.g. 0x0409
                                            // and 0x04B0 give "040904b0".
                                            UInt32 langValue = (UInt32)Marshal.ReadInt16(buffer);
                                            string queryLanguage = langValue.ToString("x4");
                                            // The code page word sits 2 bytes after the language
                                            // word.
                                            langValue = (UInt32)Marshal.ReadInt16((IntPtr)(buffer.ToInt64() + 2));
                                            queryLanguage += langValue.ToString("x4");
                                            len = 0;
                                            IntPtr data = IntPtr.Zero;
                                            //get file version
                                            string[] v2;
                                            // data points at the ProductVersion text inside
                                            // VersionInfo, and len is its length in characters
                                            // including the terminating zero.
                                            if (VerQueryValue(VersionInfo, "\\StringFileInfo\\" + queryLanguage + "\\ProductVersion", out data, out len))
                                            {
                                                string s1 = Marshal.PtrToStringAuto(data);
                                                // Comma-separated versions such as "1, 0, 0, 0" are
                                                // split on commas and dotted ones on dots; each part
                                                // is trimmed before parsing.
                                                if (s1.Contains(","))
                                                {
                                                    v2 = Marshal.PtrToStringAuto(data).Split(',');
                                                }
                                                else
                                                {
                                                    v2 = Marshal.PtrToStringAuto(data).Split('.');
                                                }

                                                // The new text is kept to len - 1 characters so it
                                                // and its zero terminator fit in the space of the
                                                // old value, e.g. len 8 allows at most 7 characters;
                                                // the printed message also shows the cut text.
                                                if (productVersion.Length > (len - 1)) 
                                                    productVersion = productVersion.Substring(0, (int)(len - 1));
                                                // Parses the current version the same way as the
                                                // requested one, with missing parts left at 0.
                                                switch (v2.Length)
                                                {
                                                    case 1:
                                                        patch1 = (UInt32)Convert.ToInt32(v2[0].Trim());
                                                        break;
                                                    case 2:
                                                        patch1 = (UInt32)Convert.ToInt32(v2[0].Trim());
                                                        patch2 = (UInt32)Convert.ToInt32(v2[1].Trim());
                                                        break;
                                                    case 3:
                                                        patch1 = (UInt32)Convert.ToInt32(v2[0].Trim());
                                                        patch2 = (UInt32)Convert.ToInt32(v2[1].Trim());
                                                        patch3 = (UInt32)Convert.ToInt32(v2[2].Trim());
                                                        break;
                                                    case 4:
                                                        patch1 = (UInt32)Convert.ToInt32(v2[0].Trim());
                                                        patch2 = (UInt32)Convert.ToInt32(v2[1].Trim());
                                                        patch3 = (UInt32)Convert.ToInt32(v2[2].Trim());
                                                        patch4 = (UInt32)Convert.ToInt32(v2[3].Trim());
                                                        break;
                                                }
                                                // The resource is rewritten only if any of the four
                                                // numbers differ; an equal version leaves the file
                                                // untouched and prints nothing.
                                                if ((ver1 != patch1) || (ver2 != patch2) || (ver3 != patch3) || (ver4 != patch4))
                                                {
                                                    //change file version string
                                                    byte[] bb = Encoding.Unicode.GetBytes(productVersion);
                                                    // The UTF-16 bytes overwrite the old ProductVersion
                                                    // text in place inside VersionInfo.
                                                    Marshal.Copy(bb, 0, data, bb.Length);
                                                    // A 16-bit zero is written right after the copied
                                                    // bytes to end the new string.
                                                    Marshal.WriteInt16(data, bb.Length, 0);
                                                    //update file version info
                                                    len = 0;
                                                    // The path "\" returns the fixed-size version
                                                    // structure inside the same block.
                                                    if (VerQueryValue(VersionInfo, "\\", out data, out len))
                                                    {
                                                        Marshal.WriteInt32((IntPtr)(data.ToInt64() + 16), (int)((ver1 << 16) | ver2));
                                                        Marshal.WriteInt32((IntPtr)(data.ToInt64() + 20), (int)((ver3 << 16) | ver4));
                                                        // The file is opened for read/write only long enough
                                                        // to strip its certificate before the resource
                                                        // update opens it again.
                                                        using (FileStream obj = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
                                                        {
                                                            // Index 0 names the first certificate in the file.
                                                            ImageRemoveCertificate(obj.SafeFileHandle.DangerousGetHandle(), 0);
                                                            obj.Close();
                                                        }
                                                        // The file must be closed first, as done above,
                                                        // since BeginUpdateResource opens it again by path.
                                                        hUpdate = BeginUpdateResource(filePath, false);
                                                        if (hUpdate == IntPtr.Zero)
                                                        {
                                                            throw new Win32Exception((int)GetLastError(), "Could not open file for writing.");
                                                        }
                                                        // Type 16 with ID 1 is the version resource in the
                                                        // Windows resource format; the language is the first
                                                        // Translation word, and the whole edited block of
                                                        // size bytes is written back.
                                                        bool ret = UpdateResource(hUpdate, (IntPtr)16, (IntPtr)1, (ushort)Marshal.ReadInt16(buffer), VersionInfo, size);

                                                        if (!ret)
                                                        {
                                                            throw new Win32Exception((int)GetLastError(), "Could not add resource.");
                                                        }

                                                        // Changes reach the file only here; any earlier
                                                        // failure throws a Win32Exception that the outer
                                                        // catch prints.
                                                        if (!EndUpdateResource(hUpdate, false))
                                                        {
                                                            throw new Win32Exception((int)GetLastError(), "Could not write changes to file.");
                                                        }
                                                        // The printed version is the possibly shortened
                                                        // productVersion string.
                                                        Console.WriteLine("Change file version action: The version of file is set to '" + productVersion + "'.");
                                                    }
                                                    else
                                                    {
                                                        Win32Exception ex = new Win32Exception((int)GetLastError(), "Could not get the fixed file version info.");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                Win32Exception ex = new Win32Exception((int)GetLastError(), "Could not get the file version.");
                                            }
                                        }
                                        else
                                        {
                                            Win32Exception ex = new Win32Exception((int)GetLastError(), "Could not get the language of the file version info.");
                                        }
                                    }
                                    else
                                    {
                                        Win32Exception ex = new Win32Exception((int)GetLastError(), "Could not get the file version info.");
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Freed here on every path, including when parsing or a resource call
                            // throws.
                            if (VersionInfo != IntPtr.Zero)
                                Marshal.FreeHGlobal(VersionInfo);
                        }
                    }
                }
                else
                    throw new ApplicationException("File '" + args[0] + "' doesn't exist.");
            }
            catch (Exception ex)
            {
                // One catch for the whole run: a missing file, an unopenable database, a bad
                // version number or a resource-update failure each end as one "Error:" line.
                Console.WriteLine("Error: " + ex.Message);
            }
            finally
            {
                // The database is closed last, after all three MSI steps have used the same
                // handle.
                if (hDatabaseHandle != IntPtr.Zero)
                    MsiInterop.MsiCloseHandle(hDatabaseHandle);
            }
        }

        /// <summary>
        /// Scans the File table for the first row whose key, column 1, matches source
        /// case-insensitively, and returns its FileName, column 3. It returns an empty string when
        /// no row matches; failures to open, execute or first-fetch the view throw, and in this
        /// tool the CustomAction step's catch handles them.
        /// </summary>
        private static string GetSourceFile(IntPtr dbHandle, string source)
        {
            string name;
            UInt32 cchValueBuf = 0;
            IntPtr hViewHandle = IntPtr.Zero;
            IntPtr hRec = IntPtr.Zero;
            StringBuilder fileName = new StringBuilder(1024);
            try
            {
                // All File rows are read and filtered in code, not with a WHERE clause.
                string sqlFile = "SELECT * FROM `File`";
                if (MsiInterop.MsiDatabaseOpenView(dbHandle, sqlFile, out hViewHandle) == 0)
                {
                    if (MsiInterop.MsiViewExecute(hViewHandle, IntPtr.Zero) == 0)
                    {
                        if (MsiInterop.MsiViewFetch(hViewHandle, ref hRec) == 0)
                        {
                            while (hRec != IntPtr.Zero)
                            {
                                // The read count is set to 512 characters before each read, since
                                // each call writes back the length it read.
                                cchValueBuf = 1024 / (uint)Marshal.SizeOf(typeof(char));
                                if (MsiInterop.MsiRecordGetString(hRec, 1, fileName, ref cchValueBuf) == 0)
                                {
                                    name = fileName.ToString();
                                    // Rows with an empty key are skipped, so an empty source never
                                    // matches.
                                    if (!string.IsNullOrEmpty(name) && CompareOBDELIXStrings(name, source))
                                    {
                                        cchValueBuf = 1024 / (uint)Marshal.SizeOf(typeof(char));
                                        // The count is set again because the key read above
                                        // changed it.
                                        if (MsiInterop.MsiRecordGetString(hRec, 3, fileName, ref cchValueBuf) == 0)
                                        {
                                            // Returning from inside the try still runs the
                                            // finally, so the view is closed on this path too.
                                            return fileName.ToString();
                                        }
                                    }
                                }
                                // Advances to the next row; the loop ends when hRec comes back
                                // zero.
                                MsiInterop.MsiViewFetch(hViewHandle, ref hRec);
                            }
                        }
                        else
                            throw new ApplicationException("Can't read the File view.");
                    }
                    else
                        throw new ApplicationException("Can't execute the File view.");
                }
                else
                    throw new ApplicationException("Can't open the File view.");
            }
            finally
            {
                if (hViewHandle != IntPtr.Zero)
                    MsiInterop.MsiViewClose(hViewHandle);
            }
            // Reached when no row matched, or when the matching row's FileName could not be read.
            return string.Empty;
        }
    }

    /// <summary>
    /// Holds two one-character string constants; the private constructor means it can't be created,
    /// only its static fields read.
    /// </summary>
    sealed class MsiAdvertiseProductFlag
    {
        /// <summary>
        /// Strings whose only character is code 0 and code 1, built once when the class is first
        /// used.
        /// </summary>
        public static readonly string MachineAssign = ((char)0).ToString();
        public static readonly string UserAssign = ((char)1).ToString();

        /// <summary>
        /// Private, so no instance of the class can be made from outside it.
        /// </summary>
        private MsiAdvertiseProductFlag()
        {
        }
    }
}
