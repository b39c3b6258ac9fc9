using System.Collections.Generic;
using System.Collections.ObjectModel;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.MainMenu
{
    /// <summary>
    /// Published by the Convert Experiment menu: the experiment key and the protocol type to convert to.
    /// </summary>
    public class ConvertExperimentTypeEvent : CompositePresentationEvent<KeyValuePair<string, ConvertExperimentTypeData>>
    {
    }

    /// <summary>
    /// Published to open the analysis term setting dialog (payload unused).
    /// </summary>
    public class OpenAnalysisTermSetEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// Published to open the qualification dialog (payload unused).
    /// </summary>
    public class OpenQualificationDialogEvent : CompositePresentationEvent<object>
    {
    }

    /// <summary>
    /// Published in compliance mode to import experiment files into the database: the selected experiment key and the files.
    /// </summary>
    public class ImportExperimentsFromFileSystemEvent : CompositePresentationEvent<KeyValuePair<string, Collection<ComplianceExperimentInfo>>>
    {
    }

    /// <summary>
    /// Published in compliance mode to export the selected database experiments to files.
    /// </summary>
    public class ExportExperimentToFileSystemEvent : CompositePresentationEvent<Collection<ComplianceExperimentInfo>>
    {
    }
}
