/*
 * Declares the payload types for Prism's event aggregator: a generic EventArgs wrapper and a set
 * of empty CompositePresentationEvent subclasses whose only content is their generic argument.
 * Publishers and subscribers get the same event instance from the aggregator by its type, so each
 * class name acts as the channel and its generic argument fixes what Publish must pass and what
 * subscribers receive. Most payloads are KeyValuePair<string, T>, pairing a string with the data.
 * The rest carry a bare value such as a string, an int or a model object.
 */
using System;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Configuration;
using System.Collections.Generic;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Wraps any single value as standard EventArgs, so an ordinary .NET event can carry a typed
    /// payload without its own args class.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T data)
        {
            this.Data = data;
        }

        /// <summary>
        /// Data has a public setter, and every handler of one raise receives the same args object,
        /// so a handler that replaces Data changes what later handlers see.
        /// </summary>
        public T Data { get; set; }
    }

    //Composite event
    public class AddRemoveExperimentEvent : CompositePresentationEvent<ExperimentAction> { }

    public class AnalysisSelectionModeChangedEvent : CompositePresentationEvent<KeyValuePair<string, AnalysisSelectionMode>> { }
    
    /// <summary>
    /// The Tuple has no item names, so publisher and subscriber must agree that Item1 is the screen
    /// and Item2 is the flag.
    /// </summary>
    public class BodyViewSelectionChangedEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<MajorScreen, bool>>> { }

    public class CloseMiniMapChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

    public class ExperimentRunStopEvent : CompositePresentationEvent<KeyValuePair<string, PlateRunState>> { }

	public class GenerateExcelDataEvent : CompositePresentationEvent<string> { }

    public class NormalizerDyeChangedEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

    public class ReleaseInstrumentMonitoringEvent : CompositePresentationEvent<string> { }

	public class RunningProgressChangedEvent : CompositePresentationEvent<KeyValuePair<string, double>> { }
	public class ReportWorkSheetAmountEvent : CompositePresentationEvent<string> { }

	public class SaveExperimentEvent : CompositePresentationEvent<KeyValuePair<string, ExperimentFileInfo>> { }

    //Prism Event
    public class CloseApplicationEvent : CompositePresentationEvent<int> { }

    public class CreateNewAdvancedExperimentEvent : CompositePresentationEvent<KeyValuePair<string, AdvancedExperimentOptions>> { }

    public class CreateNewExperimentEvent : CompositePresentationEvent<KeyValuePair<string, NewExperimentOptions>> { }

    public class ExperimentModelCreatedEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

    public class ExperimentRunStatusChangedEvent : CompositePresentationEvent<KeyValuePair<string, PlateRunState>> { }

    // Generate image and report
    public class GenerateImageEvent : CompositePresentationEvent<PlotInfo> { }

    public class OpenInstrumentConnectionEvent : CompositePresentationEvent<InstrumentExplorerMode> { }

    public class OpenRecentExperimentEvent : CompositePresentationEvent<KeyValuePair<string, ExperimentFileInfo>> { }

    public class PlateRunModeChangedEvent : CompositePresentationEvent<KeyValuePair<string, PlateRunMode>> { }

	public class ReportImageAmountEvent : CompositePresentationEvent<PlotInfo> { }
 
    /// <summary>
    /// Process the UI to save a experiment in other bounded context -- MainWindow
    /// </summary>
	public class SaveCurrentExperimentEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

	public class SaveTemplateEvent : CompositePresentationEvent<KeyValuePair<string, ExperimentFileInfo>> { }

	public class ShowInstrumentSettingsEvent : CompositePresentationEvent<KeyValuePair<string, InstrumentStates>> { }
    /// <summary>
    /// SendConfigInfo is a reference type carried inside the pair, so every subscriber receives the
    /// same instance the publisher passed.
    /// </summary>
    public class StartStopSendConfigurationEvent : CompositePresentationEvent<KeyValuePair<string, SendConfigInfo>> { }

    /// <summary>
    /// Tuple items are read-only, but the List&lt;int&gt; inside is a reference, so all subscribers
    /// and the publisher share one list and a change made by any of them is visible to the others.
    /// </summary>
    public class SyncInstrumentFilterSetsEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<List<int>, bool>>> { }
	/// <summary>
	/// This event and the next have the same string payload but are separate types, and Prism keys
	/// events by type, so publishing one never reaches subscribers of the other.
	/// </summary>
	public class UnsubscribeEventAggregatorEvents : CompositePresentationEvent<string> { }
    public class UnsubscribeEventHandlersEvent : CompositePresentationEvent<string> { }

    public class OpenMinimapEvent : CompositePresentationEvent<KeyValuePair<string, string>> { }

    public class UpdateHasInstrumentDataEvent : CompositePresentationEvent<KeyValuePair<string, bool>> { }

	public class UpdateProgressBarEvent : CompositePresentationEvent<ProgressData> { }


	/// <summary>
	/// The int and string travel together in one Tuple, and their meaning rests only on both sides
	/// using the same item order.
	/// </summary>
	public class UpdateTargetColorEvent : CompositePresentationEvent<KeyValuePair<string, Tuple<int, string>>> { }
}
