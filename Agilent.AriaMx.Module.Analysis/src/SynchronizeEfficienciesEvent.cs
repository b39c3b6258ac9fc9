using System;
using System.Collections.Generic;

using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Prism event whose payload is the experiment key and whether the standard curve efficiencies
    /// are applied to the Cq result.
    /// </summary>
    public class SynchronizeEfficienciesEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

    /// <summary>
    /// Prism event whose payload is the experiment key, the settings area that sent it and whether
    /// applying the standard curve efficiencies is enabled there.
    /// </summary>
    public class SynchronizeEfficienciesEnabledEvent : CompositePresentationEvent<Tuple<string, EfficienciesSettingsArea, bool>> { }

    /// <summary>
    /// Prism event whose payload is the experiment key of the standard curve whose confidence
    /// level changed.
    /// </summary>
    public class UpdateStandardCurveCondidenceLevelEvent : CompositePresentationEvent<string> { }

    /// <summary>
    /// Prism event whose payload is the experiment key and the plate index whose target
    /// information table target list is requested.
    /// </summary>
    public class GetTargetInformationTableTargetListEvent : CompositePresentationEvent<KeyValuePair<string, int>> { }
}
