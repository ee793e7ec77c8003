using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroVik.Deployment.Vista
{
    /// <summary>
    /// The Windows Installer functions (msi.dll) that Program calls. Every string argument is
    /// UTF-16 and binds to the W entry point. Results are Windows error codes; 0 is success.
    /// Handles are closed with MsiCloseHandle.
    /// </summary>
    internal static class MsiInterop
    {
        private const string MsiDll = "msi.dll";

        [DllImport(MsiDll, EntryPoint = "MsiOpenDatabaseW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiOpenDatabase(string szDatabasePath, MsiDbPersistMode szPersist, out IntPtr phDatabase);

        [DllImport(MsiDll, EntryPoint = "MsiDatabaseOpenViewW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        /// <summary>
        /// Gives the next row in phRecord, or 0 with ERROR_NO_MORE_ITEMS after the last one.
        /// </summary>
        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiViewFetch(IntPtr hView, ref IntPtr phRecord);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiViewModify(IntPtr hView, MsiModify eModifyMode, IntPtr hRecord);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiViewClose(IntPtr hView);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiDatabaseCommit(IntPtr hDatabase);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiCloseHandle(IntPtr hAny);

        /// <summary>
        /// pcchValueBuf is the buffer size in characters on entry and the length of the value on
        /// return.
        /// </summary>
        [DllImport(MsiDll, EntryPoint = "MsiRecordGetStringW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport(MsiDll, EntryPoint = "MsiRecordSetStringW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiRecordSetInteger(IntPtr hRecord, uint iField, int iValue);

        [DllImport(MsiDll, EntryPoint = "MsiGetSummaryInformationW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiGetSummaryInformation(IntPtr hDatabase, string szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);

        /// <summary>
        /// An integer property comes back in piValue; a text property is copied into szValueBuf,
        /// whose size in characters pcchValueBuf gives.
        /// </summary>
        [DllImport(MsiDll, EntryPoint = "MsiSummaryInfoGetPropertyW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiSummaryInfoGetProperty(IntPtr hSummaryInfo, uint uiProperty, out VariantType puiDataType, out int piValue, out FILETIME pftValue, string szValueBuf, ref int pcchValueBuf);

        [DllImport(MsiDll, EntryPoint = "MsiSummaryInfoSetPropertyW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern uint MsiSummaryInfoSetProperty(IntPtr hSummaryInfo, uint uiProperty, VariantType uiDataType, int iValue, ref FILETIME pftValue, string szValue);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern uint MsiSummaryInfoPersist(IntPtr hSummaryInfo);
    }
}
