using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Asks the plot named by the payload (key, plot type, plot key) to send its image.
    /// </summary>
    public class GeneratePlotImageEvent : CompositePresentationEvent<PlotInfo>
    {
    }
}
