/*
 * A Prism event whose payload pairs a string key with a seven-item tuple, which subscribers read
 * by position from Item1 to Item7.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class UploadPostRunFileToDatabaseStatusChangedEvent : CompositePresentationEvent<KeyValuePair<string,Tuple<ComplianceExperimentInfo,string,string,bool,string,bool,bool>>>
    {
    }
}
