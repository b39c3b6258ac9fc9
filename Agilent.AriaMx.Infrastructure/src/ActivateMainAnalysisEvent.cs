using System;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published to show a major screen of an experiment: the experiment key and the screen.
    /// </summary>
    public class ActivateMainAnalysisEvent : CompositePresentationEvent<Tuple<string, MajorScreen>>
    {
    }
}
