/*
 * Holds the thermal profile protocol for the setup screen, along with a segment selection model
 * and raw-data plot settings. An ElementChanged subscription keeps the selection's segment count
 * matched to the protocol. Segment add, remove and move requests edit the protocol first and then
 * raise ThermalProfileChanged with args describing the action. The class also estimates run time,
 * counts data collection points, looks for an HRM melt segment and checks segment, interval and
 * cycle limits. XML output wraps the protocol in a ThermalProfileSetup element followed by the
 * plots model. ClearModel and Dispose detach the handler before dropping the protocol.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{


    /// <summary>
    /// Model for the ThermalProfile screen in the user interface. Manages the ThermalProfile element and the ShallowThermalProfileSelection.
    /// </summary>
    [XmlRootAttribute("ApplicationThermalProfile")]
    public class ThermalProfileSetupScreenModel : MajorScreenModel, IThermalProfileSetupScreenModel, IDisposable, IXmlSerializable, INotifyActionModel
    {
        #region -- Constants --

        /// <summary>
        /// The name of this xml node.
        /// </summary>
        private const string XML_NODE_ELEMENT_NAME = "ThermalProfileSetup";

        public const string THERMAL_PROFILE_KEY = "ThermalProfile";
        public const string THERMAL_PROFILE_FILENAME = "ThermalProfile.xml";

        /// <summary>
        /// The default parameters used to instantiate the Default Fast Ramping 
        /// HRM Segment and to check for the validity of that segment.
        /// </summary>
        public static double DefaultHRMResolution = 0.2;
        /// <summary>
        /// These defaults are public static fields, not constants, so any code can change them at
        /// run time.
        /// </summary>
        public static double DefaultStandardMeltResolution = 0.5;
        public static int DefaultMeltSegmentSoakTime = 5;

        #endregion

        #region -- Events --

        /// <summary>
        /// This event will be raised when a new element has been added, removed or moved in the ThermalProfile.
        /// </summary>
        public event Action<NotifyCollectionChangedEventArgs> ThermalProfileChanged;

        #endregion Events

        #region -- Constructors --

        /// <summary>
        /// Creates a new Thermal Profile
        /// </summary>
        public ThermalProfileSetupScreenModel()
        {
            // Both parts come from their DefaultGenerateAction factories, so a new screen model
            // starts with a generated default profile rather than an empty one.
            this.ThermalProfileProtocol = ThermalProfileProtocolModel.DefaultGenerateAction();
            this.ShallowThermalProfileSelection = ShallowThermalProfileSelectionModel.DefaultGenerateAction();

            // The selection must be sized to the protocol's segment count here, because
            // ElementChangedHandler only reacts to later size changes.
            this.ShallowThermalProfileSelection.SetSegmentCount(this.ThermalProfileProtocol.SegmentCount);
            this.RawDataPlotsSetupModel = new RawDataPlotsModel();

            // Listens for changes to the element.
            this.ThermalProfileProtocol.ElementChanged += this.ElementChangedHandler;
        }

        /// <summary>
        ///  Constructor for profiles loaded from a file.
        /// </summary>
        public ThermalProfileSetupScreenModel(IThermalProfileProtocolModel thermalProfileProtocolModel)
        {
            // The supplied protocol is stored by reference, not copied, and this model then owns
            // it: Dispose disposes it.
            this.ThermalProfileProtocol = thermalProfileProtocolModel;
            this.ShallowThermalProfileSelection = ShallowThermalProfileSelectionModel.DefaultGenerateAction();
            this.ShallowThermalProfileSelection.SetSegmentCount(this.ThermalProfileProtocol.SegmentCount);
            this.RawDataPlotsSetupModel = new RawDataPlotsModel();

            // Listens for changes to the element.
            this.ThermalProfileProtocol.ElementChanged += this.ElementChangedHandler;
        }

        #endregion Constructors


        #region -- Operations --
        /// <summary>
        /// Plot settings that WriteXml writes after the protocol and ReadXml reads back into this
        /// same instance. Dispose sets it to null.
        /// </summary>
        public RawDataPlotsModel RawDataPlotsSetupModel { get; private set; }

        /// <summary>
        /// The root element for the thermal profile setup xml file.
        /// </summary>
        public IThermalProfileProtocolModel ThermalProfileProtocol { get; private set; }

        /// <summary>
        /// Specifies if a user-defined segment should be highlighted by the user.
        /// </summary>
        public ShallowThermalProfileSelectionModel ShallowThermalProfileSelection { get; private set; }

        /// <summary>
        /// Inserts a new segment at the given index.
        /// </summary>
        public void AddSegment(int index, ThermalProfileProtocolSegment newSegmentModel)
        {
            // A null segment is ignored and no event is raised.
            if (newSegmentModel != null)
            {
                // The args are built before the insert and carry the added segment and its index,
                // so listeners can tell what changed and where.
                NotifyCollectionChangedEventArgs undoAction = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newSegmentModel, index);
                this.ThermalProfileProtocol.Insert(index, newSegmentModel);
                // The event is raised only after the protocol has changed, so handlers see the
                // updated list.
                this.OnThermalProfileChanged(undoAction);
            }
        }

        /// <summary>
        /// Raises the ThermalProfileChanged event.
        /// </summary>
        /// <param name="e"> The event args to be sent when the event is raised.</param>
        protected virtual void OnThermalProfileChanged(NotifyCollectionChangedEventArgs e)
        {
            // With no subscribers the change is made silently.
            if (this.ThermalProfileChanged != null)
            {
                this.ThermalProfileChanged(e);
            }
        }
        
        /// <summary>
        /// Removes the segment at the given index from the thermal profile.
        /// </summary>
        public void RemoveSegment(int index)
        {
            // The segment is captured before removal so it can be reported in the event args and
            // disposed afterwards.
            ThermalProfileProtocolSegment removedSegment = this.ThermalProfileProtocol[index] as ThermalProfileProtocolSegment;
            NotifyCollectionChangedEventArgs undoAction = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedSegment, index);
            this.ThermalProfileProtocol.RemoveAt(index);
            this.OnThermalProfileChanged(undoAction);
            // Disposal happens only after listeners have handled the Remove event, so they can
            // still read the segment while handling it.
            removedSegment.Dispose();
        }

        /// <summary>
        /// Moves a segment within the thermal profile.
        /// </summary>
        public void MoveSegment(int sourceIndex, int targetIndex)
        {
            // The args carry a list of both segments, source first, with targetIndex as the new
            // index and sourceIndex as the old one.
            ThermalProfileProtocolSegment sourceSegment = this.ThermalProfileProtocol[sourceIndex] as ThermalProfileProtocolSegment;
            ThermalProfileProtocolSegment targetSegment = this.ThermalProfileProtocol[targetIndex] as ThermalProfileProtocolSegment;
            List<ThermalProfileProtocolSegment> temp = new List<ThermalProfileProtocolSegment>();
            temp.Add(sourceSegment);
            temp.Add(targetSegment);
            NotifyCollectionChangedEventArgs undoAction = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, temp, targetIndex, sourceIndex);
            // The segment is removed first and then inserted, so targetIndex applies to the
            // shortened list. Example: moving index 0 to 2 in [A,B,C] gives [B,C], then [B,C,A].
            this.ThermalProfileProtocol.RemoveAt(sourceIndex);
            this.ThermalProfileProtocol.Insert(targetIndex, sourceSegment);
            this.OnThermalProfileChanged(undoAction);
        }

        /// <summary>
        /// Calculates the estimated run time of the thermal profile segments in seconds.
        /// </summary>
        /// <returns>
        /// The estimated run time in seconds. If the thermal profile is invalid then 0 is returned.
        /// </returns>
        public int CalculateEstimatedRunTime()
        {
            // Each plateau costs its duration plus 1 s per cycle, and each ramp costs 1 s per 2.5
            // degrees. Ramps that collect data add 3.5 s per 2.5-degree unit, and a fixed 5 s is
            // added at the end. For the first segment, 25 is used as the starting temperature.
            const int secondToRun = 5;
            const int dataCollectionTime = 1;
            const double rampDataCollectTime = 3.5;
            const double tempDiffUnit = 2.5;
            const int beginSoakTime = 25;
            int estimatedRunTime = 0;
            int rampDataCollectionNum = 0;
            double startTemp, endTemp, segmentTempDiff, rampTempDiff, nextSegmentLeftTemp;
            IThermalProfileProtocolSegment startSegment;
            // This is a direct cast, so a protocol of any other IThermalProfileProtocolModel type
            // throws InvalidCastException.
            var thermalProfileProtocolModel = (ThermalProfileProtocolModel)ThermalProfileProtocol;

            for (int i = 0; i < thermalProfileProtocolModel.SegmentCount; i++)
            {
                IThermalProfileProtocolSegment currentSegment = thermalProfileProtocolModel.GetSegment(i);

                // Segments are expected to hold plateau/ramp pairs. Any segment with an odd
                // interval count makes the whole estimate 0, which is the invalid case described
                // in the summary.
                if (currentSegment.IntervalCount % 2 == 1)
                {
                    return 0;
                }

                // j tracks the interval's position in IntervalList so that the neighbouring
                // plateaus can be read by index.
                int j = 0;
                foreach (IThermalProfileProtocolInterval interval in currentSegment.IntervalList)
                {
                    if (interval is IThermalProfileProtocolPlateau)
                    {
                        var plateau = (ThermalProfileProtocolPlateau)interval;
                        // Example: a 30 s plateau over 40 cycles adds (30 + 1) * 40 = 1240 s.
                        estimatedRunTime = estimatedRunTime + (plateau.DurationInSeconds + dataCollectionTime) * currentSegment.NumberOfCyclesRequested;
                    }
                    else if (j != 0)
                    {
                        // A ramp past position 0 runs between the plateaus on either side of it.
                        // Its time is their left-temperature difference divided by 2.5, times the
                        // cycle count, truncated to int. Example: 95 to 60 over 40 cycles gives 35
                        // / 2.5 * 40 = 560 s.
                        startTemp = ((ThermalProfileProtocolPlateau)currentSegment.IntervalList[j - 1]).LeftTemperature;
                        endTemp = ((ThermalProfileProtocolPlateau)currentSegment.IntervalList[j + 1]).LeftTemperature;
                        segmentTempDiff = System.Math.Abs(startTemp - endTemp);
                        estimatedRunTime = estimatedRunTime + (int)((segmentTempDiff / tempDiffUnit) * currentSegment.NumberOfCyclesRequested);
                        // A ramp whose CollectionType is not None also adds the same units to
                        // rampDataCollectionNum, which is charged at 3.5 s per unit after the
                        // loop.
                        if (interval.CollectionType != CollectionType.None)
                        {
                            rampDataCollectionNum = rampDataCollectionNum + (int)((segmentTempDiff / tempDiffUnit) * currentSegment.NumberOfCyclesRequested);
                        }
                    }
                    else
                    {
                        // A ramp at position 0 leads into the segment. It starts at 25 for the
                        // first segment; otherwise it starts at the left temperature of the
                        // previous segment's last interval, falling back to 25 if that segment has
                        // no intervals.
                        if (i == 0)
                        {
                            startTemp = beginSoakTime;
                        }
                        else
                        {
                            startSegment = thermalProfileProtocolModel.GetSegment(i - 1);
                            if (startSegment.IntervalList != null && startSegment.IntervalList.ElementCount > 0)
                            {
                                startTemp = ((ThermalProfileProtocolPlateau)startSegment.IntervalList.Last).LeftTemperature;
                            }
                            else
                            {
                                startTemp = beginSoakTime;
                            }
                        }

                        // The first cycle ramps once from startTemp to the plateau after this
                        // ramp. Each remaining cycle ramps from the segment's last interval back
                        // to that plateau, hence the factor NumberOfCyclesRequested - 1. Example:
                        // 25 to 95, then last 60, over 40 cycles gives 28 + 35 / 2.5 * 39 = 28 +
                        // 546 = 574 s.
                        endTemp = ((ThermalProfileProtocolPlateau)currentSegment.IntervalList.Last).LeftTemperature;
                        nextSegmentLeftTemp = ((ThermalProfileProtocolPlateau)currentSegment.IntervalList[j + 1]).LeftTemperature;
                        rampTempDiff = System.Math.Abs(startTemp - nextSegmentLeftTemp);
                        segmentTempDiff = System.Math.Abs(endTemp - nextSegmentLeftTemp);
                        estimatedRunTime = estimatedRunTime + (int)(rampTempDiff / tempDiffUnit);
                        estimatedRunTime = estimatedRunTime + (int)(segmentTempDiff / tempDiffUnit * (currentSegment.NumberOfCyclesRequested - 1));  // cycle

                        if (interval.CollectionType != CollectionType.None)
                        {
                            rampDataCollectionNum = rampDataCollectionNum + (int)(rampTempDiff / tempDiffUnit);
                            // Cycle
                            rampDataCollectionNum = rampDataCollectionNum + (int)(segmentTempDiff / tempDiffUnit * (currentSegment.NumberOfCyclesRequested - 1));  // cycle
                        }
                    }
                    j++;
                }
            }
            // Collecting ramp units are converted at 3.5 s each, truncated, and then the fixed 5 s
            // is added. Example: 10 units add 35 + 5 = 40 s to the running total.
            estimatedRunTime = estimatedRunTime + (int)(rampDataCollectionNum * rampDataCollectTime);
            estimatedRunTime = estimatedRunTime + secondToRun;
            return estimatedRunTime;
        }

        /// <summary>
        /// Counts data collection points over the whole profile. Melt segments count resolution
        /// steps across each collecting interval; other segments count one point per collecting
        /// interval per cycle.
        /// </summary>
        public int CalculateTotalDataCollectionPoint()
        {
            int totalDataCollectionStop = 0;
            IThermalProfileProtocolInterval intervalModel;
            ThermalProfileProtocolPlateau startPlateau;
            ThermalProfileProtocolPlateau endPlateau;
            var thermalProfileProtocolModel = (ThermalProfileProtocolModel)ThermalProfileProtocol;

            foreach (IThermalProfileProtocolSegment segment in thermalProfileProtocolModel)
            {
                if (segment.SegmentType == SegmentType.Melt)
                {
                    for (int intervalIndex = 0; intervalIndex < segment.IntervalCount; intervalIndex++)
                    {
                        intervalModel = segment.IntervalList[intervalIndex];

                        if (intervalModel.IsCollectDataEnabled)
                        {
                            // In a melt segment, a collecting interval is read as a ramp between
                            // the plateaus before and after it. The number of steps is the
                            // difference of their right temperatures divided by the segment's
                            // Resolution.
                            startPlateau = (ThermalProfileProtocolPlateau)segment.IntervalList[intervalIndex - 1];
                            endPlateau = (ThermalProfileProtocolPlateau)segment.IntervalList[intervalIndex + 1];
                            float resolutionSteps = (float)((endPlateau.RightTemperature - startPlateau.RightTemperature) / segment.Resolution);

                            // Any fractional step is rounded up, and one more point is added for
                            // the starting temperature. Example: 60 to 95 at 0.5 gives 70 steps,
                            // so 71 points per cycle; at 0.3 it gives about 116.67 steps, so 116 +
                            // 1 + 1 = 118.
                            float portion = resolutionSteps % 1;
                            bool incrementIfFloat = !(portion == 0.0f);
                            totalDataCollectionStop += (Convert.ToInt32((resolutionSteps - portion) + Convert.ToInt32(incrementIfFloat) + 1)) * segment.NumberOfCyclesRequested;
                        }
                    }
                }
                else
                {
                    // Outside melt segments, each interval with data collection enabled counts
                    // once for every requested cycle.
                    foreach (IThermalProfileProtocolInterval plateu in segment)
                    {
                        if (plateu.IsCollectDataEnabled)
                        {
                            totalDataCollectionStop += segment.NumberOfCyclesRequested;
                        }
                    }
                }
            }
            return totalDataCollectionStop;
        }
        /// <summary>
        /// Clears the ThermalProfile model.
        /// </summary>
        public void ClearModel()
        {
            // The handler is detached before the reference is dropped, so the old protocol no
            // longer resizes the selection. The protocol is not disposed here, and
            // ThermalProfileProtocol is left null.
            if (this.ThermalProfileProtocol != null)
            {
                this.ThermalProfileProtocol.ElementChanged -= this.ElementChangedHandler;
            }
            this.ThermalProfileProtocol = null;
        }

        public bool HasHRMSegmentInThermalProfile()
        {
            // Returns true at the first Melt segment whose IsHRMMeltSegment is set. An empty
            // profile returns false. The same direct cast as in CalculateEstimatedRunTime applies.
            var thermalProfile = (ThermalProfileProtocolModel)this.ThermalProfileProtocol;
            for (int i = 0; i < thermalProfile.SegmentCount; i++)
            {
                if (thermalProfile[i].SegmentType == SegmentType.Melt && thermalProfile[i].IsHRMMeltSegment == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Dispose the model.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the model.
        /// </summary>
        /// <param name="disposing">
        /// Dispose the managed class properties, only if it is calling from Dispose as true.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed members are released. The handler is detached before the protocol is
            // disposed, and each reference is then nulled, so a second Dispose call skips them.
            if (disposing)
            {
                if (this.ThermalProfileProtocol != null)
                {
                    this.ThermalProfileProtocol.ElementChanged -= this.ElementChangedHandler;
                    this.ThermalProfileProtocol.Dispose();
                    this.ThermalProfileProtocol = null;
                }

                if (this.ShallowThermalProfileSelection != null)
                {
                    this.ShallowThermalProfileSelection.Dispose();
                    this.ShallowThermalProfileSelection = null;
                }

                this.RawDataPlotsSetupModel = null;
            }
        }

        #endregion Operations

        #region -- Xml IO --

        /// <summary>
        /// Returns null. This is required for IXmlSerializable interface.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the xml node which corresponds to this object type and builds
        /// a fresh copy of it from the serialized data in the process.
        /// </summary>
        /// <param name="reader">The xml reader which has the data of the node to be deserialized.</param>
        public void ReadXml(XmlReader reader)
        {
            // Expects the reader on the ApplicationThermalProfile root. The first Read moves
            // inside it; a ThermalProfileSetup element, if present, is then read into the existing
            // protocol instance rather than a new one.
            reader.Read(); // Clears the <ThermalProfileSetup> tag
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == XML_NODE_ELEMENT_NAME)
            {
                this.ThermalProfileProtocol.ReadXml(reader);
                reader.Read(); // Clears the ThermalProfileProtocol tag </ThermalProfileSetup>
            }

            // Next it advances to an optional RawDataPlotsModel element, which is read into the
            // existing plots model. The final Read advances once more past it.
            reader.Read();
            if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "RawDataPlotsModel")
            {
                this.RawDataPlotsSetupModel.ReadXml(reader);
            }
            reader.Read();
        }

        /// <summary>
        /// Writes the current ThermalProfile object to xml.
        /// </summary>
        /// <param name="writer">The xml writer which will write the object's data to xml.</param>
        public void WriteXml(XmlWriter writer)
        {
            // The write order matches what ReadXml expects: the protocol inside a
            // ThermalProfileSetup element, then the plots model's output, which ReadXml looks for
            // as a RawDataPlotsModel element.
            writer.WriteStartElement(XML_NODE_ELEMENT_NAME);
            this.ThermalProfileProtocol.WriteXml(writer);
            writer.WriteEndElement();
            this.RawDataPlotsSetupModel.WriteXml(writer);
        }
        #endregion Xml IO

        #region -- Validators --

        /// <summary>
        /// Validate Thermal Profile Setup
        /// </summary>
        /// <returns>An empty string if valid, otherwise the key of the failed check.</returns>
        public string ValidateThermalProfileSetup()
        {
            // Checks run in order and the first failure's key is returned. They fail on more than
            // 20 segments, more than 300 intervals in total, any Amplification segment with over
            // 40 intervals, or more than five Amplification segments requesting over 50 cycles.
            const string TOTAL_SEGMENT_EXCEED = "TotalSegmentExceed";
            const string TOTAL_PLATEAU_EXCEED = "TotalPlateauExceed";
            const string PLATEAU_EXCEED_AMP_SEGMENT = "PlateauExceedPerAmpSegment";
            const string MAX_CYCLE_VALUE_EXCEED = "MaxCycleValueExceed";
            const string FAILED_TO_VALIDATE = "FailedToValidateThermalProfileSetup";
            const int MAX_SEGMENT = 20;
            const int MAX_PLATEAU = 40;
            const int MAX_TOTAL_PLATEAU = 300;
            const int MAX_CYCLE = 50;

            try
            {
                if (this.ThermalProfileProtocol.SegmentCount > MAX_SEGMENT)
                {
                    return TOTAL_SEGMENT_EXCEED;
                }

                if (this.ThermalProfileProtocol.TotalIntervalCount > MAX_TOTAL_PLATEAU)
                {
                    return TOTAL_PLATEAU_EXCEED;
                }

                // Example: six Amplification segments at 60 cycles fail on the sixth, while five
                // such segments pass this check.
                int cycleExceedCount = 0;
                for (int i = 0; i < this.ThermalProfileProtocol.SegmentCount; i++)
                {
                    if (this.ThermalProfileProtocol[i].SegmentType == SegmentType.Amplification)
                    {
                        if (this.ThermalProfileProtocol[i].IntervalCount > MAX_PLATEAU)
                        {
                            return PLATEAU_EXCEED_AMP_SEGMENT;
                        }

                        if (this.ThermalProfileProtocol[i].NumberOfCyclesRequested > MAX_CYCLE)
                        {
                            cycleExceedCount += 1;
                            if (cycleExceedCount > 5)
                            {
                                return MAX_CYCLE_VALUE_EXCEED;
                            }
                        }
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                // Any exception during validation, such as the null reference left after
                // ClearModel, is logged and returned as the failure key instead of being thrown.
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
                return FAILED_TO_VALIDATE;
            }
        }



        #endregion Validators

        #region -- Private Methods --

        /// <summary>
        /// Event handler for the ThermalProfile's ListChanged and ItemChanged events.
        /// </summary>
        private void ElementChangedHandler(object sender, ElementChangedEventArgs e)
        {
            // Only size changes resize the selection model; other element changes are ignored.
            if (e is ListSizeChangedEventArgs)
            {
                int newSegmentCount = this.ThermalProfileProtocol.SegmentCount;
                this.ShallowThermalProfileSelection.SetSegmentCount(newSegmentCount);
            }
        }

        #endregion Private Methods
    }
}
