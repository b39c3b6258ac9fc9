namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Success code of a connect status reply (1 when the connection was made).
    /// </summary>
    public enum CommunicationEventResponseCode
    {
        Failed = 0,
        Success = 1
    }
}
