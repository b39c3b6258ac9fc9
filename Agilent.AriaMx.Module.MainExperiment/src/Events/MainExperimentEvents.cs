using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.Model;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainExperiment
{
    /// <summary>
    /// Published with the experiment key and the experiments added to the project (null when none).
    /// </summary>
    public class AddNewExperimentsEvent : CompositePresentationEvent<KeyValuePair<string, List<ProjectItemData>>>
    {
    }

    /// <summary>
    /// Published with the folder of an experiment whose load worker has finished (compliance backup).
    /// </summary>
    public class LoadWorkerRunCompletedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Published with the experiment key and a page's text (the experiment notes).
    /// </summary>
    public class TextDataAvailableEvent : CompositePresentationEvent<KeyValuePair<string, KeyValuePair<PageType, TextData>>>
    {
    }

}
