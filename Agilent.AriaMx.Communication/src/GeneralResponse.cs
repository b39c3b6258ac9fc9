namespace Agilent.AriaMx.Communication
{
    /// <summary>
    /// Result of a request call on a communicator service; the services return 1 when the
    /// request was sent.
    /// </summary>
    public enum GeneralResponse
    {
        Error = 0,
        NoError = 1,
        Warning = 2
    }
}
