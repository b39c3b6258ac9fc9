using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Published by the instrument qualification test to have the qualification test experiment
    /// written to a file before the test sends it to the instrument; the payload is the experiment
    /// name (key) and the full file path (value). The file must exist when Publish returns.
    /// </summary>
    public class CreateQualificationTestExperimentFileEvent : CompositePresentationEvent<KeyValuePair<string, string>>
    {
    }
}
