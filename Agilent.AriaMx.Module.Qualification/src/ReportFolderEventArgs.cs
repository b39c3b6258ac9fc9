/*
 * Input request that also carries a test instance, held as an IFilename value.
 */
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Module.Qualification
{
    public class ReportFolderEventArgs : InputRequiredEventArgs
    {
        public IFilename TestInstance { get; set; }
    }
}
