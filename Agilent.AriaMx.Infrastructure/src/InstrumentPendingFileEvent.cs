/*
 * A Prism event whose payload pairs a string key with an int.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class InstrumentPendingFileEvent : CompositePresentationEvent<KeyValuePair<string, int>>
    {
    }
}
