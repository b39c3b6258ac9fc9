using System;
using System.Diagnostics;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Reads per-process memory from Windows performance counters.
    /// </summary>
    public class MemoryHelper
    {
        /// <summary>
        /// Once found, an instance name is stored here; each reading looks the name up again.
        /// </summary>
        public string m_testProcessInstanceName;

        /// <summary>
        /// Gets the working set memory in KB
        /// </summary>
        public double GetPrivateWorkingSet(Process targetProcess)
        {
            if (targetProcess == null || targetProcess.HasExited)
            {
                // -1 marks a missing or exited process and is not a real reading.
                return -1;
            }

            using (var p = new PerformanceCounter())
            {
                p.CategoryName = "Process";
                p.CounterName = "Working Set - Private";
                p.InstanceName = GetProcessInstanceName(targetProcess);
                // The raw value is in bytes, so dividing by 1024 gives KB. A first NextValue can
                // return 0 on some counters.
                return p.NextValue() / 1024;
            }
        }

        /// <summary>
        /// Gets the performance counter instance name of a process
        /// </summary>
        /// <param name="targetProcess">The target process</param>
        /// <returns>InstanceName</returns>
        public string GetProcessInstanceName(Process targetProcess)
        {
            // The cache is cleared first, so a failed lookup leaves no stale name.
            m_testProcessInstanceName = null;

            var p = new PerformanceCounterCategory("Process");
            string[] instanceNames = p.GetInstanceNames();
            // Instance names such as "app#1" do not match the process name, so the matching ID is
            // searched for instead.
            foreach (string instance in instanceNames)
            {
                using (var processIdCounter = new PerformanceCounter("Process", "ID Process", instance, true))
                {
                    // An instance whose process exits during the scan can throw here.
                    int val = (int)processIdCounter.RawValue;
                    if (val == targetProcess.Id)
                    {
                        m_testProcessInstanceName = instance;
                        return m_testProcessInstanceName;
                    }
                }
            }

            if (targetProcess != null)
            {
                // Falls back to the plain process name, which may match the wrong instance when
                // several processes share that name.
                return targetProcess.ProcessName;
            }

            throw (new Exception("Could not find performance counter"));
        }
    }
}
