using System.Collections.Generic;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.ImportFromLimsFile
{
    /// <summary>
    /// Published with the panel's experiment key and the experiment setups read from a LIMS file,
    /// so the experiment with that key is created from them.
    /// </summary>
    public class ImportExperimentFromLimsFileEvent : CompositePresentationEvent<KeyValuePair<string, List<LimsImportExperimentSetupInfo>>>
    {
    }
}
