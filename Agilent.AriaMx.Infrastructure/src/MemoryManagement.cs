/*
 * Asks Windows, through the psapi EmptyWorkingSet call, to trim the current process's working set
 * so that its pages leave physical memory. The call's return value is ignored.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Agilent.AriaMx.Infrastructure
{
    public static class MemoryManagement
    {
        [DllImport("psapi.dll")]
        private static extern int EmptyWorkingSet(IntPtr hwProc);

        public static void ReleaseApplicationWorkingSet()
        {
            EmptyWorkingSet(Process.GetCurrentProcess().Handle);
        }
    }
}
