/*
 * A Prism aggregator event whose payload pairs a string key with a MajorScreen value.
 */
using System.Collections.Generic;
using Agilent.AriaMx.ModelNew.PlateRun;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Infrastructure
{
    public class GeneratePreviewImageEvent : CompositePresentationEvent<KeyValuePair<string, MajorScreen>>
    {
    }
}
