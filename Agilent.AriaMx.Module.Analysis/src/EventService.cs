/*
 * Declares Prism composite-presentation event types for publishing and subscribing through the
 * event aggregator. Each class fixes only its payload type and adds no members.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Analysis.Models;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Event to notify LegendTable to update color
    /// </summary>
    public class UpdateLegendDataEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<KeyValuePair<string, KeyValuePair<int, UpdatedLegendListItem>>>
    {
    }
      

    /// <summary>
    /// The payload pairs a string key with an integer and the changed allele-discrimination
    /// settings.
    /// </summary>
    public class AlleleDiscriminationChangedEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<KeyValuePair<string, Tuple<int, AlleleDiscriminationSettingsProperty>>>
    {
    }


    public class ResultTableSelectionStateChangedEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }

    public class SelectAllResultDataItemsCommandEvent : Microsoft.Practices.Prism.Events.CompositePresentationEvent<KeyValuePair<string, bool>>
    {
    }
}
