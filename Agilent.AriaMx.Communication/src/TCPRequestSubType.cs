namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// TCP Request Sub Type
    /// </summary>
    public enum TCPRequestSubType : ushort
    {
        /// <summary>
        /// A transfer larger than one packet is sent as Start, any number of Continue, then End.
        /// </summary>
        Start = 0,      // Start sub packet.
        Continue,       // Continue sub packet.
        End,            // End sub packet.
        GetDownloadSize // Get Download file size
    }
}
