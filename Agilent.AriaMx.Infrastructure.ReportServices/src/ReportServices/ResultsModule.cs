namespace Agilent.AriaMx.Infrastructure.ReportServices
{
    /// <summary>
    /// The module or output that asks for report data (plot images, pages, export data); senders
    /// and receivers compare it to tell their requests apart.
    /// </summary>
    public enum ResultsModule
    {
        /// <summary>
        /// No module.
        /// </summary>
        None,
        AmpliPlex,
        Export,
        PlateSetupViewer,
        ReportGeneration,
        ResultPlots,
    }
}
