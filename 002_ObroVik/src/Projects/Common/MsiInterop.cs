using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObroVik.Projects.Common
{
    /// <summary>
    /// The Windows Installer functions (msi.dll) the publish form reads an .msi with: the summary
    /// information and the Property table. String arguments are UTF-16 (W entry points); results
    /// are Windows error codes, 0 being success; handles are closed with MsiCloseHandle.
    /// </summary>
    internal static class MsiInterop
    {
        private const string MsiDll = "msi.dll";

        [DllImport(MsiDll, EntryPoint = "MsiOpenDatabaseW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiOpenDatabase(string szDatabasePath, MsiDbPersistMode szPersist, out IntPtr phDatabase);

        [DllImport(MsiDll, EntryPoint = "MsiDatabaseOpenViewW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiViewFetch(IntPtr hView, ref IntPtr phRecord);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiViewClose(IntPtr hView);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiCloseHandle(IntPtr hAny);

        [DllImport(MsiDll, EntryPoint = "MsiRecordGetStringW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport(MsiDll, ExactSpelling = true)]
        internal static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

        [DllImport(MsiDll, EntryPoint = "MsiGetSummaryInformationW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiGetSummaryInformation(IntPtr hDatabase, string szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);

        /// <summary>
        /// An integer property comes back in piValue; a text property is copied into szValueBuf,
        /// whose size in characters pcchValueBuf gives.
        /// </summary>
        [DllImport(MsiDll, EntryPoint = "MsiSummaryInfoGetPropertyW", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern Utilities.MsiError MsiSummaryInfoGetProperty(IntPtr hSummaryInfo, uint uiProperty, out VariantType puiDataType, out int piValue, out System.Runtime.InteropServices.ComTypes.FILETIME pftValue, StringBuilder szValueBuf, ref int pcchValueBuf);
    }
}
