/*
 * A Prism event whose payload pairs a string key with a bool value.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class SaveExperimentSucccessEvent : CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
