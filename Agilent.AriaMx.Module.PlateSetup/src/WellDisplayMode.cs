/*
 * Lists the ways a well can draw itself, with implicit values numbered from PathData at 0.
 */
namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// Describes how a well draws its self (based on mode).
    /// </summary>
    public enum WellDisplayMode
    {
        /// <summary>
        /// Well draws with little attention to window size.
        /// </summary>
        PathData,

        /// <summary>
        /// Zoomed in Well draws with little attention to window size.
        /// </summary>
        ZoomPathData,

        /// <summary>
        /// Well draws with large attention to window size.
        /// </summary>
        RunData,

        /// <summary>
        /// Well draws after analysis is complete.
        /// </summary>
        AnalysisData,

        WellTypeOnly,

        None,

        /// <summary>
        /// Default has value 6, so an unassigned WellDisplayMode field holds 0, which is PathData,
        /// not Default or None.
        /// </summary>
        Default,

        PlateRunAuditTrail,
    }
}
