/*
 * Reports memory use for the current process. This covers the managed heap size from the garbage
 * collector, the working set and private memory, either combined into one formatted line or read
 * one at a time.
 */
using System;
using System.Diagnostics;

namespace TELVINIA.Utils.Diagnostics
{
    public static class Memory
    {
        /// <summary>
        /// Get the process Id, working set, GC total memory information
        /// </summary>
        /// <returns>Returns Id=nnn, GCTotalMemory=nnn, WorkingSet=nnn</returns>
        public static string GetMemoryInfoString()
        {
            using (Process process = Process.GetCurrentProcess())
            { 
                // GC.GetTotalMemory(false) reads the current heap size without forcing a
                // collection first.
                return string.Format("ProcessID: {0}, GC: {1:# ### ### ##0}, WorkingSet: {2:# ### ### ##0}, PrivateMemorySize: {3:### ### ##0}",
                       process.Id, GC.GetTotalMemory(false), GetWorkingSet(), process.PrivateMemorySize64);
            }
        }

        public static long GetTotalMemory()
        {
            return GC.GetTotalMemory(false);
        }

        public static long GetWorkingSet()
        {
            long result;
            try
            {
                result = System.Environment.WorkingSet;
            }
            catch (Exception)
            {
                // A failure to read the working set is reported as -1 rather than thrown, and that
                // -1 then shows up in GetMemoryInfoString.
                result = -1;
            }

            return result;
        }
    }

}
