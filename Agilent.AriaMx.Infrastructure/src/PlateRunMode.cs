/*
 * Lists the plate run modes, numbered 0 through 2.
 */
namespace Agilent.AriaMx.Infrastructure
{
    public enum PlateRunMode
    {
        RunStatus = 0,
        RawDataPlots,
        StartRun
    }
}
