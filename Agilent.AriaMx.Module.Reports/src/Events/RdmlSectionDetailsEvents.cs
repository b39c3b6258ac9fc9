using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    /// <summary>
    /// Asks the experimenter section of the experiment (payload: key) for its details.
    /// </summary>
    public class GetExperimenterDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The experimenter section's answer to GetExperimenterDetailsEvent.
    /// </summary>
    public class ExperimenterDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, ExperimenterType>>
    {
    }

    /// <summary>
    /// Asks the general details section (payload: key) for the publisher details.
    /// </summary>
    public class GetPublisherDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The general details section's answer to GetPublisherDetailsEvent.
    /// </summary>
    public class PublisherDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, RdmlIdType>>
    {
    }

    /// <summary>
    /// Gives the dye section the dyes of the experiment.
    /// </summary>
    public class DyeDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<DyeType>>>
    {
    }

    /// <summary>
    /// Asks the dye section (payload: key) for the dyes as edited.
    /// </summary>
    public class GetDyeDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The dye section's answer to GetDyeDetailsEvent.
    /// </summary>
    public class ModifiedDyeDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<DyeType>>>
    {
    }

    /// <summary>
    /// Gives the sample section the samples of the experiment.
    /// </summary>
    public class SampleDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<SampleType>>>
    {
    }

    /// <summary>
    /// Gives the sample section the references of the thermal cycling conditions.
    /// </summary>
    public class ThermalCyclingConditionsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<IdReferencesType>>>
    {
    }

    /// <summary>
    /// Asks the sample section (payload: key) for the samples as edited.
    /// </summary>
    public class GetSampleDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The sample section's answer to GetSampleDetailsEvent.
    /// </summary>
    public class ModifiedSampleDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<SampleType>>>
    {
    }

    /// <summary>
    /// Gives the target section the targets of the experiment.
    /// </summary>
    public class TargetDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<TargetType>>>
    {
    }

    /// <summary>
    /// Asks the target section (payload: key) for the targets as edited.
    /// </summary>
    public class GetTargetDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The target section's answer to GetTargetDetailsEvent.
    /// </summary>
    public class ModifiedTargetDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, List<TargetType>>>
    {
    }

    /// <summary>
    /// Gives the run section the run of the experiment.
    /// </summary>
    public class RunDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, RunType>>
    {
    }

    /// <summary>
    /// Asks the run section (payload: key) for the run as edited.
    /// </summary>
    public class GetRunDetailsEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// The run section's answer to GetRunDetailsEvent.
    /// </summary>
    public class ModifiedRunDetailsAvailableEvent : CompositePresentationEvent<KeyValuePair<string, RunType>>
    {
    }
}
