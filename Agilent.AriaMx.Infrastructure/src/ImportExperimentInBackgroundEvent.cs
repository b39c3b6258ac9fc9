/*
 * A Prism event whose payload pairs a string key with an ExperimentFileInfo, two strings and two
 * bools.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class ImportExperimentInBackgroundEvent :
        CompositePresentationEvent<KeyValuePair<string, Tuple<ExperimentFileInfo, string, string, bool, bool>>>
    {
    }
}
