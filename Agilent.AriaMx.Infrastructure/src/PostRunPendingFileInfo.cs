namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Class stores information of the RT-PCR experiment files in the post run file pending folder 
    /// </summary>
    public class PostRunPendingFileInfo
    {
        /// <summary>
        /// Whether this is a CFR related file
        /// </summary>
        public bool IsCFRPostRunFile { get; set; }

        /// <summary>
        /// Full path of the post run file
        /// </summary>
        public string PostRunFileFullPath { get; set; }

        /// <summary>
        /// Instrument IP address
        /// </summary>
        public string InstrumentIPAddress { get; set; }
    }
}
