/*
 * Wraps a runtime status and a thermal cycling status received together and exposes them through
 * their interfaces. The CFR and non-CFR file counts are read from the runtime status on each
 * access, so the runtime status passed in must not be null.
 */
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Communication
{
    public class RuntimeMessage : IRuntimeMessage
    {
        private RuntimeStatus m_runtimeStatus;
        private ThermalCyclingStatus m_thermalCycleStatus;

        public RuntimeMessage(RuntimeStatus runtime, ThermalCyclingStatus thermal)
        {
            m_runtimeStatus = runtime;
            m_thermalCycleStatus = thermal;
        }

        public IRuntimeStatus RuntimeStatus
        {
            get { return m_runtimeStatus; }
        }

        public IThermalCyclingStatus ThermalProfileStatus
        {
            get { return m_thermalCycleStatus; }
        }

        public int CFRFiles
        {
            get { return m_runtimeStatus.CFRFiles; }
        }

        public int NonCFRFiles
        {
            get { return m_runtimeStatus.NonCFRFiles; }
        }
       
    }
}
