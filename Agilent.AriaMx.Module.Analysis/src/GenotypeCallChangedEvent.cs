using System;
using Agilent.AriaMx.Model.Analysis;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Payload is the experiment key, the plate index and the new genotype call.
    /// </summary>
    public class GenotypeCallChangedEvent : CompositePresentationEvent<Tuple<string, int, GenotypeCall>>
    {
    }
}
