/*
 * Lists the four ways a run's time can be shown.
 */
namespace Agilent.AriaMx.Module.PlateRun
{
    public enum TimeDisplayMode { EstimatedRuntime, TimeRemaining, Paused, ElapsedTime };
}
