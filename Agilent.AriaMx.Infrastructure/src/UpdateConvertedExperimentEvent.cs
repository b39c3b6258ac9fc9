/*
 * A Prism event whose payload pairs a string key with a tuple of a ProtocolType and a bool flag.
 */
using System;
using System.Collections.Generic;
using Agilent.AriaMx.Configuration;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UpdateConvertedExperimentEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<ProtocolType,bool>>>
    {
    }
}
