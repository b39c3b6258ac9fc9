/*
 * Lists the reasons a login is requested; members take implicit values from 0, so None is 5.
 */
namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Specifies the login mode.
    /// </summary>
    public enum LoginMode
    {
        SendConfiguration,
        MonitorRun,
        FileExplorer,
        CancelRun,
        StopPauseExperiment,
        None,
        McpRunningLogin,
        McpStartupLogin,
        McpRestartLogin,
        PostRunPendingFileTransfer
    }
}
