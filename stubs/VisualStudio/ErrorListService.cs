// Stand-in for Visual Studio's Error List service (SVsErrorList: IVsErrorList, IVsTaskList), the members
// a task provider (the registrar's ErrorListProvider) calls: it registers, has its tasks refreshed, and goes.
// On a refresh the list reads the provider's tasks as Visual Studio does and prints each new one to the
// console with its category: "Error List: <Error|Warning|Message>: <text>".
// Called members only; the rest throw NotImplementedException.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Stubs
{
    public class ErrorListService : IVsErrorList, IVsTaskList
    {
        private readonly List<IVsTaskProvider> providers = new List<IVsTaskProvider>();
        private readonly HashSet<IVsTaskItem> shown = new HashSet<IVsTaskItem>();

        // The cookie is the provider's place in the list, from 1.
        public int RegisterTaskProvider(IVsTaskProvider pProvider, out uint pdwProviderCookie)
        {
            providers.Add(pProvider);
            pdwProviderCookie = (uint)providers.Count;
            return 0;
        }

        public int UnregisterTaskProvider(uint dwProviderCookie)
        {
            providers[(int)dwProviderCookie - 1] = null;
            return 0;
        }

        public int RefreshTasks(uint dwProviderCookie)
        {
            int hr = providers[(int)dwProviderCookie - 1].EnumTaskItems(out var items);
            var item = new IVsTaskItem[1];
            while (hr == 0 && items.Next(1, item, null) == 0)
                if (shown.Add(item[0]))
                {
                    item[0].get_Text(out var text);
                    uint category = 0;
                    (item[0] as IVsErrorItem)?.GetCategory(out category);
                    Console.WriteLine("Error List: " + new[] { "Error", "Warning", "Message" }[category] + ": " + text);
                }
            return hr;
        }

        // Not called by the product: the real Visual Studio object would answer these.
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.EnumTaskItems(out global::Microsoft.VisualStudio.Shell.Interop.IVsEnumTaskItems ppenum) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.AutoFilter(global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY cat) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.UpdateProviderInfo(uint dwProviderCookie) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.SetSilentOutputMode(int fSilent) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.DumpOutput(uint dwReserved, global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY cat, global::Microsoft.VisualStudio.OLE.Interop.IStream pstmOutput, out int pfOutputWritten) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.RegisterCustomCategory(ref Guid guidCat, uint dwSortOrder, global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY[] pCat) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.UnregisterCustomCategory(global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY catAssigned) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.AutoFilter2(ref Guid guidCustomView) { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsErrorList.BringToFront() { throw new NotImplementedException(); }
        int global::Microsoft.VisualStudio.Shell.Interop.IVsErrorList.ForceShowErrors() { throw new NotImplementedException(); }
    }
}
