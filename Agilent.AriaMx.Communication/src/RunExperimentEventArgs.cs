/*
 * Read-only event data that carries one experiment key string, stored as given and returned by
 * ExperimentKey.
 */
using System;

namespace Agilent.AriaMx.Communication {
    public class RunExperimentEventArgs : EventArgs {
        string m_experimentKey;

        public RunExperimentEventArgs(string experimentKey) {
            m_experimentKey = experimentKey;
        }

        public string ExperimentKey {
            get {
                return m_experimentKey;
            }
        }
    }
}
