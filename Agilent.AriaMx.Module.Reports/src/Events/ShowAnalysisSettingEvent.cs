/*
 * Four Prism aggregator events share one payload shape, a string key paired with a Boolean; they
 * differ only by type, so each keeps its own subscribers apart.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.Events
{
    public class ShowAnalysisSettingEvent : CompositePresentationEvent<KeyValuePair<String, Boolean>> { }

    public class PageNumberVisibilityChangeEvent : CompositePresentationEvent<KeyValuePair<String, Boolean>> { }

    public class RunDateVisibilityChangeEvent : CompositePresentationEvent<KeyValuePair<String, Boolean>> { }

    public class ExperimentNameVisibilityChangeEvent : CompositePresentationEvent<KeyValuePair<String, Boolean>> { }
}
