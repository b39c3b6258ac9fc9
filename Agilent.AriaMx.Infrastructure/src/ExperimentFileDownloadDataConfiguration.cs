/*
 * Holds the file path setting for experiment file downloads.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public class ExperimentFileDownloadDataConfiguration
    {
        public string ExperimentFileDownloadFilePath { get; set; }
    }
}
