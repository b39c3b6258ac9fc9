/*
 * Plain property bag carrying an experiment key, an instrument IP address, two file paths and a
 * success flag.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class MonitorRunData
    {
        public string SelectedExperimentKey { get; set; }

        public string InstrumentIPAddress { get; set; }

        public string ExperimentFilePath { get; set; }

        public string InstrumentDataFilePath { get; set; }

        public bool Success { get; set; }
    }
}
