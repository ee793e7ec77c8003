// Stand-in for Visual Studio's activity log (SVsActivityLog, IVsActivityLog), the member the Visual
// Studio SDK's ServiceProvider calls when it becomes the global provider: an entry is kept nowhere, as
// Visual Studio keeps none unless started with /log. Called members only; the rest throw NotImplementedException.
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Stubs
{
    public class ActivityLog : IVsActivityLog
    {
        public int LogEntry(uint actType, string pszSource, string pszDescription) => 0;

        // Not called by the product: the real Visual Studio object would answer these.
        int IVsActivityLog.LogEntryGuid(uint actType, string pszSource, string pszDescription, Guid guid) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryHr(uint actType, string pszSource, string pszDescription, int hr) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryGuidHr(uint actType, string pszSource, string pszDescription, Guid guid, int hr) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryPath(uint actType, string pszSource, string pszDescription, string pszPath) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryGuidPath(uint actType, string pszSource, string pszDescription, Guid guid, string pszPath) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryHrPath(uint actType, string pszSource, string pszDescription, int hr, string pszPath) { throw new NotImplementedException(); }
        int IVsActivityLog.LogEntryGuidHrPath(uint actType, string pszSource, string pszDescription, Guid guid, int hr, string pszPath) { throw new NotImplementedException(); }
    }
}
