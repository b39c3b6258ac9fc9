/*
 * Writes a trace line, tagged with a method name and local time, to System.Diagnostics.Trace
 * listeners, but only while the static IsDebug flag is set; it starts off.
 */
using System;
using System.Diagnostics;

namespace Agilent.AriaMx.InstrumentCommunicator
{
    public static class Tracer
    {
        public static bool IsDebug = false;

        public static void WriteLine(string message, string methodName)
        {
            if (IsDebug)
            {
                String s_message = string.Format("Trace: {0} \t- {1} @ {2}", methodName, message, DateTime.Now);
                Trace.WriteLine(s_message);
            }
        }
    }
}
