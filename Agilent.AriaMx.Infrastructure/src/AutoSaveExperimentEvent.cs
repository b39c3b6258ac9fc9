using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published when an experiment is to be saved after its run: the experiment key and the run state.
    /// </summary>
    public class AutoSaveExperimentEvent : CompositePresentationEvent<KeyValuePair<string, PlateRunState>>
    {
    }
}
