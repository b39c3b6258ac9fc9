/*
 * Declares an internal Prism event that carries an AlleleDiscriminationAnalysisSettingData
 * instance under a string key.
 */
using System.Collections.Generic;
using Agilent.AriaMx.Module.Analysis.Models;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis.Events
{
    internal class AlleleDiscriminationAnalysisDataCreateEvent : CompositePresentationEvent<KeyValuePair<string, AlleleDiscriminationAnalysisSettingData>>
    {

    }
}
