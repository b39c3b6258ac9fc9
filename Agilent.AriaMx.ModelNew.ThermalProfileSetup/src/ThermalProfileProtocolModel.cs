/*
 * Holds a thermal profile as an ordered list of segments, each made of intervals, and maps flat
 * interval indices across all segments onto a segment and a position within it. The ramp and
 * plateau lookups assume each segment alternates ramp then plateau, so ramp k sits at flat index
 * 2k and plateau k at 2k+1. GetIntervalAt walks the segments to resolve a flat index, and
 * GetDataCollectionIntervals counts intervals the same way so its indices line up. XML reading and
 * writing handle the ID and fast-ramping attributes and then defer to the base list. Registration
 * with the undo/redo manager resolves the experiment service under the "ThermalProfile" key.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    public class ThermalProfileProtocolModel : SegmentList<IThermalProfileProtocolSegment>, IThermalProfileProtocolModel
    {
        /// <summary>
        /// Each new instance gets a fresh identifier until ReadXml replaces it. It is exposed
        /// without hyphens ("N" format) but written to XML in the default hyphenated form; the Guid
        /// string constructor accepts both.
        /// </summary>
        private Guid thermalProfileSetupID = Guid.NewGuid();

        /// <summary>
        /// Defaults to true, and ReadXml also falls back to true when the attribute is absent.
        /// </summary>
        private bool isFastRamping = true;
        
        public void InitializeDefault()
        {
            // The segment generate action is handed to the base initialization before the segment
            // count is set to zero, so the model starts with no segments.
            InitializeDefault(ThermalProfileProtocolSegment.DefaultGenerateAction);
            SetSegmentCount(0);
        }

        public string ThermalProfileSetupID
        {
            get { return thermalProfileSetupID.ToString("N"); }
        }

        public bool IsFastRamping
        {
            get
            {
                return isFastRamping;
            }
            set
            {
                // Returning early on an unchanged value means no undo action is recorded and no
                // PropertyChanged is raised.
                if (isFastRamping == value)
                {
                    return;
                }

                // The old value is passed before the field is overwritten, so it is still
                // available to the notification.
                OnNotifyAction("IsFastRamping", isFastRamping);
                isFastRamping = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsFastRamping"));
            }
        }

        /// <summary>
        /// Not read or written by ReadXml/WriteXml here, so it is not kept across XML
        /// serialization.
        /// </summary>
        public bool? IsPreReadSetup { get; set; }
        
        public IIntervalIndexConverter IntervalIndexConverter
        {
            // A new converter is built over this model on every access, so it always reflects the
            // current segments; TotalIntervalCount therefore builds one per call.
            get { return new IntervalIndexConverter(this); }
        }

        public int TotalIntervalCount
        {
            get { return IntervalIndexConverter.TotalIntervalCount; }
        }

        /// <summary>
        /// Key that GetColumnarDataForPropertyKey answers, and the model's own group in the
        /// columnar property keys.
        /// </summary>
        public static string TOTAL_INTERVAL_COUNT = "Total Interval Count";
        
        /// <summary>
        /// This is the common part of the ReadXML that can be used by derived classes. 
        /// The root element and attributes are read here.
        /// </summary>
        /// <param name="reader">The XmlReader stream from which the object is deserialized.</param>
        public override void ReadXml(XmlReader reader)
        {
            // If attribute parsing throws, the finally block still lets the base read the segments
            // before the exception propagates.
            try
            {
                if (reader.HasAttributes)
                {
                    // If the element has attributes but no ThermalProfileSetupUniqueID, the Guid
                    // constructor is given null and throws. A malformed value also throws. Without
                    // any attributes, the current ID and flag are kept.
                    thermalProfileSetupID = new Guid(reader["ThermalProfileSetupUniqueID"]);
                    // A missing attribute means true; otherwise Convert.ToBoolean parses
                    // "True"/"False" without regard to case.
                    isFastRamping = reader.GetAttribute("IsFastRamping") == null || Convert.ToBoolean(reader["IsFastRamping"]);
                }
            }
            finally
            {
                base.ReadXml(reader);
            }
        }

        /// <summary>
        /// Writes the root attributes and the segments.
        /// </summary>
        /// <param name="writer">The XmlWriter stream to which the object is serialized.</param>
        public override void WriteXml(XmlWriter writer)
        {
            // Attributes must be written before the base writes the segments as child content.
            // bool.ToString gives "True"/"False", which ReadXml reads back.
            writer.WriteAttributeString("ThermalProfileSetupUniqueID", thermalProfileSetupID.ToString());
            writer.WriteAttributeString("IsFastRamping", isFastRamping.ToString());
            base.WriteXml(writer);
        }
        
        public IThermalProfileProtocolSegment GetSegment(int index)
        {
            // Out-of-range handling is whatever the base indexer does.
            return this[index];
        }

        public int GetIntervalIndexForRamp(int rampIndex)
        {
            // Flat index across all segments, not within one segment: ramp 3 maps to 6, and
            // GetIntervalIndexForPlateau(3) maps to 7.
            return rampIndex * 2;
        }

        public int GetIntervalIndexForPlateau(int plateauIndex)
        {
            return GetIntervalIndexForRamp(plateauIndex) + 1;
        }

        public IThermalProfileProtocolRamp GetRamp(int rampIndex)
        {
            var intervalIndex = GetIntervalIndexForRamp(rampIndex);
            // Throws InvalidCastException if the interval at that position is not a ramp, for
            // example when a segment breaks the ramp/plateau alternation.
            return (IThermalProfileProtocolRamp)GetIntervalAt(intervalIndex);
        }

        public IThermalProfileProtocolPlateau GetPlateau(int plateauIndex)
        {
            var intervalIndex = GetIntervalIndexForPlateau(plateauIndex);
            return (IThermalProfileProtocolPlateau) GetIntervalAt(intervalIndex);
        }

        private object GetIntervalAt(int intervalIndex)
        {
            // Example with segments of 4 and 6 intervals and index 5: 5 is not below 4, so it
            // becomes 1 and the second segment's interval [1] is returned. Any index of 10 or more
            // runs past every segment.
            foreach (IThermalProfileProtocolSegment segment in this)
            {
                if (intervalIndex < segment.IntervalCount)
                {
                    return segment[intervalIndex];
                }
                intervalIndex -= segment.IntervalCount;
            }
            // Also reached when the model has no segments.
            throw new ArgumentOutOfRangeException("intervalIndex");
        }

        /// <summary>
        /// WE will return the interval indices in the order of segment, plateau
        /// </summary>
        public IntegerVector GetDataCollectionIntervals()
        {
            // Every interval advances the counter, enabled or not, so the returned indices match
            // GetIntervalAt and the ramp/plateau index methods. The result is in ascending order.
            var dataCollectionIntervals = new IntegerVector();

            var intervalIndex = 0;
            // The loop variables cast to the concrete segment and interval types, so other
            // implementations in the list would throw InvalidCastException.
            foreach (ThermalProfileProtocolSegment segment in this)
            {
                foreach (ThermalProfileProtocolInterval interval in segment.IntervalList)
                {
                    if (interval.IsCollectDataEnabled)
                    {
                        dataCollectionIntervals.Add(intervalIndex);
                    }
                    intervalIndex++;
                }
            }

            return dataCollectionIntervals;
        }

        #region columnar format support
        /// <summary>
        /// Three groups: the segment's two key groups at [0] and [1], then the model's own group at
        /// [2]. ToStringColumnar relies on this order. New arrays are built on each call.
        /// </summary>
        public static string[][] ThermalProfileProtocolModelAllPropertyKeys
        {
            get
            {
                return new[]
                       {
                           ThermalProfileProtocolSegment.StaticAllPropertyKeys[0],
                           ThermalProfileProtocolSegment.StaticAllPropertyKeys[1],
                           new[] {TOTAL_INTERVAL_COUNT}
                       };
            }
        }

        public override string[][] AllPropertyKeys
        {
            get { return ThermalProfileProtocolModelAllPropertyKeys; }
        }

        public static string[][] ThermalProfileProtocolModelAllCollectionKeys
        {
            get
            {
                // Group [0] comes from the segment level and group [1] from the model level.
                // ToStringColumnar drops the last two keys of each group.
                return new[]
                       {
                           ThermalProfileProtocolSegment.StaticAllCollectionKeys[0],
                           new[] {Element.INDEX_KEY, Element.ELEMENT_KEY}
                       };
            }
        }

        public override string[][] AllCollectionKeys
        {
            get { return ThermalProfileProtocolModelAllCollectionKeys; }
        }

        public override object GetColumnarDataForPropertyKey(string key)
        {
            // A null key throws NullReferenceException here. Any key other than the total interval
            // count throws DoesNotExecuteException.
            if (key.Equals(TOTAL_INTERVAL_COUNT))
            {
                return TotalIntervalCount;
            }
            throw new DoesNotExecuteException("unknown key (key = " + key + ")");
        }

        public string ToStringColumnar()
        {
            var propertyKeys = AllPropertyKeys;
            var elementKeys = AllCollectionKeys;

            var buffer = new StringBuilder();
            // The header runs from the model level inward: model properties, model collection
            // keys, segment properties, segment collection keys, then interval properties.
            // Subarray drops the last two keys of each collection group, so the two-key model
            // group {INDEX_KEY, ELEMENT_KEY} contributes nothing.
            var headerKeys = new[]
                             {
                                 propertyKeys[2],
                                 ArrayOps.Subarray(elementKeys[1], 0, elementKeys[1].Length - 2),
                                 propertyKeys[1],
                                 ArrayOps.Subarray(elementKeys[0], 0, elementKeys[0].Length - 2),
                                 propertyKeys[0]
                             };
            buffer.Append(StringOps.ToString(ArrayOps.Concatenate(headerKeys), -1, "\t"));
            buffer.AppendLine();
            
            // One tab-separated row is written per element of every segment, and a segment with no
            // elements writes no rows.
            for (var i = 0; i < Size; i++)
            {
                var segment = this[i];
                for (var j = 0; j < segment.ElementCount; j++)
                {
                    // Coordinates run innermost first: element index j, then segment index i,
                    // matching the depth of 2 passed below.
                    var coords = new[] { j, i };
                    var data = GetColumnarElementData(coords, propertyKeys, elementKeys, 2);
                    buffer.AppendLine(StringOps.ToString(data, -1, "\t"));
                }
            }
            return buffer.ToString();
        }
        #endregion

        /// <summary>
        /// Returns the segment index of the first AMPLIFICATION segment
        /// and the segment element index of the plateau with data collection enabled
        /// at element index 2, otherwise of the last such plateau
        /// </summary>
        /// <param name="segmentID"></param>
        /// <param name="segmentElementID"></param>
        public void GetDefaultAmplificationSegmentElement(out int segmentID, out int segmentElementID)
        {
            // Default values of -1 indicate no valid segment and segment element were found.
            segmentID = segmentElementID = -1;

            // An empty model returns with both outputs still at -1.
            if (ElementCount <= 0)
            {
                return;
            }
            
            for (int i = 0; i < ElementCount; i++)
            {
                var segment = this[i];
                // Segments before the first amplification segment are skipped; the break below
                // stops the search after that segment.
                if (segment.SegmentType != SegmentType.Amplification)
                {
                    continue;
                }

                for (int j = 0; j < segment.ElementCount; j++)
                {
                    var element = segment[j];

                    if (!(element is ThermalProfileProtocolPlateau))
                    {
                        continue;
                    }
                    var plateau = (ThermalProfileProtocolPlateau) element;
                    
                    if (plateau.CollectionType != CollectionType.None)
                    {
                        //return index of Second detection plateau
                        if(j == 2)
                        {
                            segmentID = i;
                            // j/2 turns an element index into a plateau index under the
                            // ramp/plateau alternation.
                            segmentElementID = j/2; // approximately index +1 (due to the ramp in between)
                            return;
                        }
                        // The search goes on without returning, so the last collecting plateau
                        // wins: with collecting plateaus at j=1 and j=3 the result is plateau 1.
                        // If the segment has none, both outputs stay -1.
                        segmentID = i;
                        segmentElementID = j/2;
                    }
                }
                break; // Break as this protocol shouldn't have more than 1 amplification segment
            }
        }

        /// <summary>
        /// Returns the segment index of the first MELT segment that has a ramp with data collection enabled
        /// and the segment element index of its LAST ramp with data collection enabled
        /// </summary>
        /// <param name="segmentID"></param>
        /// <param name="segmentElementID"></param>
        public void GetDefaultMeltSegmentElement(out int segmentID, out int segmentElementID)
        {
            // Default values of -1 indicate no valid segment and segment element were found.
            segmentID = segmentElementID = -1;

            for (int i = 0; i < ElementCount; i++)
            {
                // Set before the type check, so when no melt segment has a collecting ramp,
                // segmentID ends as the last segment index while segmentElementID stays -1.
                // Callers should test segmentElementID.
                segmentID = i;
                var segment = this[i];
                if (segment.SegmentType != SegmentType.Melt)
                {
                    continue;
                }
                // Scanning from the end finds the last collecting ramp first; a collecting ramp at
                // j=4 gives ramp index 2.
                for (int j = segment.ElementCount - 1; j >= 0; j--)
                {
                    var element = this[segmentID][j];

                    if (!(element is ThermalProfileProtocolRamp))
                    {
                        continue;
                    }
                    var ramp = (ThermalProfileProtocolRamp)element;

                    if (ramp.CollectionType != CollectionType.None)
                    {
                        segmentElementID = j/2;
                        return;
                    }
                }
            }
        }

        public ThermalProfileProtocolModel()
        {
        }

        /// <summary>
        /// This instance will be the default instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public new static readonly GenerateAction<ThermalProfileProtocolModel> DefaultGenerateAction =
            delegate
            {

                var taqMethod = new ThermalProfileProtocolModel();
                // Registration with undo/redo comes before InitializeDefault, unlike the demo
                // action, which never registers.
                taqMethod.Register();
                taqMethod.InitializeDefault();
                return taqMethod;
            };
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static readonly GenerateAction<ThermalProfileProtocolModel> Demo1GenerateAction =
            delegate
            {
                var thermalProfileProtocolModel = new ThermalProfileProtocolModel();
                var preMeltSegment = new ThermalProfileProtocolSegment("Pre-Melt", 1);
                // 10 minutes and 0 seconds gives a 600 s plateau at 95 degrees.
                var plateauA = new ThermalProfileProtocolPlateau(10, 0, 95);
                preMeltSegment.AddPlateauAndRamp(plateauA);

                var ampSegment = new ThermalProfileProtocolSegment("Amplification", 40);
                var plateauB = new ThermalProfileProtocolPlateau(0, 30, 95);
                ampSegment.AddPlateauAndRamp(plateauB);
                // 1 minute gives a 60 s plateau at 60 degrees with End collection, the only
                // collecting interval in the demo.
                var collectionPlateauD = new ThermalProfileProtocolPlateau(1, 0, 60, CollectionType.End);
                ampSegment.AddPlateauAndRamp(collectionPlateauD);
                
                thermalProfileProtocolModel.Add(preMeltSegment);
                thermalProfileProtocolModel.Add(ampSegment);

                return thermalProfileProtocolModel;
            };

        #region Undo Redo methods

        public override void Register()
        {
            var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                // Registers under the selected experiment, while Unregister uses the closing
                // experiment's key, so removal targets the experiment being closed.
                var undoRedoManager = experimentService.GetUndoRedoManager(experimentService.SelectedExperimentKey, "ThermalProfile");
                undoRedoManager.Register(this);
            }
        }

        public override void Unregister()
        {
            var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (experimentService != null)
            {
                var undoRedoManager = experimentService.GetUndoRedoManager(experimentService.ClosingExperimentKey, "ThermalProfile");
                undoRedoManager.Unregister(this);
            }
        }

        #endregion

        /// <summary>
        /// This method determines whether the specified Thermal Profile plateau
        /// has a Data Marker.
        /// </summary>
        public bool HasDataMarker(int segmentNumber, int segmentElementNumber, SegmentElement elementType)
        {
            // Only an upper bound is checked: a negative segmentNumber is not rejected here.
            if (SegmentCount > segmentNumber)
            {
                IThermalProfileProtocolSegment segment = this[segmentNumber];
                // Requiring 2(n+1) intervals ensures both ramp 2n and plateau 2n+1 exist; for n=1,
                // four intervals are needed, with the ramp at 2 and the plateau at 3.
                if (segment.IntervalCount >= (segmentElementNumber + 1) * 2)
                {
                    // Any element type other than Plateau is treated as a ramp.
                    var interval = elementType == SegmentElement.Plateau
                        ? segment[(segmentElementNumber*2) + 1]
                        : segment[segmentElementNumber*2];
                    if (interval.CollectionType != CollectionType.None)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unregisters from undo/redo and disposes the segments.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // With disposing false nothing runs, including base.Dispose. Otherwise the model
            // unregisters from undo/redo, disposes each segment, and then disposes the base.
            if (disposing)
            {
                Unregister();
                foreach (IThermalProfileProtocolSegment s in this)
                {
                    s.Dispose();
                }
                base.Dispose(true);
            }
        }
    }
}
