/*
 * Models one thermal-profile segment: its name, requested cycle count, resolution, soak time and
 * segment type, plus an interval list holding ramp/plateau pairs with the ramp at even index 2k
 * and its plateau at 2k+1. Each property setter marks the experiment's "ThermalProfile" undo/redo
 * manager as changed and raises NotifyAction with the old value before storing the new one, then
 * raises an element-changed event. Interval changes bubble up through IntervalList_Changed the
 * same way. Constructors register the segment and its list with the undo/redo manager, and Dispose
 * unregisters them and disposes every interval. ReadXml and WriteXml round-trip the segment as a
 * ThermalProfileSegment element with attributes followed by the interval list.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using Agilent.AriaMx.UndoRedo;
using System.Globalization;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
	public class ThermalProfileProtocolSegment : Element, IThermalProfileProtocolSegment, IXmlSerializable, IDisposable, INotifyAction
	{
		/// <summary>
		/// XML element and attribute names, shared by ReadXml and WriteXml so the two stay
		/// symmetric.
		/// </summary>
		private const string ThermalProfileSegmentNode = "ThermalProfileSegment";
		private const string RequestedCycleCountNode = "RequestedCycleCount";
		private const string NameNode = "Name";
        private const string ResolutionNode = "Resolution";
        private const string SoakTimeNode = "SoakTime";

		private string name;
		// Property changed event args are singletons.
		static readonly PropertyChangedEventArgs nameChangedEventArgs = new PropertyChangedEventArgs("Name");

		private int requestedCycleCount;
		// Property changed event args are singletons.
		static readonly PropertyChangedEventArgs numberOfCyclesRequestedChangedEventArgs = new PropertyChangedEventArgs("NumberOfCyclesRequested");
        
        /// <summary>
        /// Neither constructor sets this, so every new segment starts as Amplification until a
        /// setter or ReadXml changes it.
        /// </summary>
        private SegmentType segmentType = SegmentType.Amplification;

        private double resolution = 0.5;
        private int soakTime = 1;

       // Property changed event args are singletons.
        static readonly PropertyChangedEventArgs resolutionChangedEventArgs = new PropertyChangedEventArgs("Resolution");
        static readonly PropertyChangedEventArgs soakTimeChangedEventArgs = new PropertyChangedEventArgs("SoakTime");

        /// <summary>
        /// Key strings that GetColumnarDataForPropertyKey matches with ordinal Equals, and that
        /// StaticAllPropertyKeys lists for the segment-level row.
        /// </summary>
        public static string NAME_KEY = "Name";
		public static string REQUESTED_CYCLE_COUNT_KEY = "Requested Cycle Count";
		public static string INTERVAL_LIST_COUNT_KEY  = "Interval List Count";
        public static string RESOLUTION_KEY  = "Resolution";
        public static string SOAK_TIME_KEY = "Soak Time";

	    /// <summary>
	    /// Factory handed to list initialisers; it yields a segment with the default-constructor
	    /// values.
	    /// </summary>
	    public static readonly GenerateAction<IThermalProfileProtocolSegment> DefaultGenerateAction = () => {
															return new ThermalProfileProtocolSegment();
														};

		/// <summary>
		/// Defaults: empty name, 1 cycle, resolution 0.5, soak time 1.
		/// </summary>
		public ThermalProfileProtocolSegment() : this("", 1, 0.5, 1) {
		}

        /// <summary>
        /// Resolution and soak time keep their field initialisers, 0.5 and 1, here.
        /// </summary>
        public ThermalProfileProtocolSegment(string name, int requestedCycleCount)
        {
            this.name = name;
            this.requestedCycleCount = requestedCycleCount;
            // The list must exist before Register, because Register hands this.intervalList to the
            // undo/redo manager as well.
            this.intervalList = new IntervalList<IThermalProfileProtocolInterval>();
            Register();

            // Subscribed after registration; Dispose removes this same handler before disposing
            // the list.
            this.intervalList.ElementChanged += IntervalList_Changed;
        }
        
        public ThermalProfileProtocolSegment(string name, int requestedCycleCount, double resolution, int soakTime) 
		{
            this.name = name;
			this.requestedCycleCount = requestedCycleCount;
            this.resolution = resolution;
            this.soakTime = soakTime;
            this.intervalList = new IntervalList<IThermalProfileProtocolInterval>();
            Register();

            this.intervalList.ElementChanged += IntervalList_Changed;
		}

		#region IThermalProfilePart Members

        public bool IsHRMMeltSegment
        {
            get
            {
                // Exact double equality, so only a stored resolution of 0.2 counts; 0.5, the
                // default, gives false.
                return this.Resolution == 0.2;
            }
        }
		public string Name {
			get {
				return name;
			}

			set {
                var oldValue = name;
				// An unchanged value returns early, so no undo mark and no events are raised for a
				// no-op assignment.
				if(oldValue == value) {
					return;
				}
                this.UpdateUndoRedoManager(true);
                // Raised before the field changes so listeners receive the value being replaced,
                // which an undo step needs to restore it.
                this.OnNotifyAction(ThermalProfileProtocolSegment.NameNode, oldValue);
                name = value;
                var newValue = name;
                // Carries both old and new name, along with the cached PropertyChanged args for
                // "Name".
                OnElementChanged(new SegmentNameChangedEventArgs(oldValue, newValue), nameChangedEventArgs);
			}
		}

		public int NumberOfCyclesRequested {
			get {
				return requestedCycleCount;
			}
			set {
                var oldValue = requestedCycleCount;
				if(oldValue == value) {
					return;
				}
                this.UpdateUndoRedoManager(true);
                // Uses the property name, not an XML node name, as the action key.
                this.OnNotifyAction("NumberOfCyclesRequested", oldValue);
				requestedCycleCount = value;
                var newValue = requestedCycleCount;
                OnElementChanged(new NumberOfCyclesRequestedChangedEventArgs(oldValue, newValue), numberOfCyclesRequestedChangedEventArgs);
			}
		}

        public double Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                var oldValue = resolution;
                if (oldValue == value)
                {
                    return;
                }
                // Same sequence as Name: undo mark, notify with old value, assign, then raise the
                // change with old and new values.
                this.UpdateUndoRedoManager(true);
                this.OnNotifyAction(ThermalProfileProtocolSegment.ResolutionNode, oldValue);
                resolution = value;
                var newValue = resolution;
                OnElementChanged(new ResolutionChangedEventArgs(oldValue, newValue), resolutionChangedEventArgs);
            }
        }

        public int SoakTime
        {
            get
            {
                return soakTime;
            }
            set
            {    
                var oldValue = soakTime;
                if (oldValue == value)
                {
                    return;
                }
                // Same sequence as the other setters; soak time is a whole number.
                this.UpdateUndoRedoManager(true);
                this.OnNotifyAction(ThermalProfileProtocolSegment.SoakTimeNode, oldValue);
                soakTime = value;
                var newValue = soakTime;
                OnElementChanged(new SoakTimeChangedEventArgs(oldValue, newValue), soakTimeChangedEventArgs);
            }
        }

        public SegmentType SegmentType
        {
            get
            {
                return segmentType;
            }
            set
            {
                // Unlike the other setters, this one does not mark the undo/redo manager changed
                // and raises a plain PropertyChanged instead of an element-changed event.
                if (segmentType == value)
                {
                    return;
                }

                OnNotifyAction("SegmentType", segmentType);

                segmentType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SegmentType"));
            }
        }

		public int IntervalCount {
			get {
				// After Dispose the list is null, and this returns 0 instead of throwing.
				if (intervalList == null) {
					return 0;
				}
				return intervalList.ElementCount;
			}
		}

		public IntervalList<IThermalProfileProtocolInterval> IntervalList
		{
			get { return intervalList; }
		}

		/// <summary>
		/// Reads the list directly, so it fails after Dispose, unlike IntervalCount.
		/// </summary>
		public int Size { get { return intervalList.Size; } }

		public void InitializeDefault(GenerateAction<IThermalProfileProtocolInterval> generateElementAction) {
			intervalList.InitializeDefault(generateElementAction);
		}		
			
		#endregion

		#region ItemList Members

		public IThermalProfileProtocolInterval this[int index] {
			get {
				return intervalList[index];
			}
			set {
				intervalList[index] = value;
			}
		}

		public int ElementCount {
			get {
				return intervalList.ElementCount;
			}
		}

		public bool ValueIsAdjusting {
			get {
				return intervalList.ValueIsAdjusting;
			}
			set {
				intervalList.ValueIsAdjusting = value;
			}
		}

		public IThermalProfileProtocolInterval First {
			get {
				return intervalList.First;
			}
			set { 
				intervalList.First = value;
			}
		}

		public IThermalProfileProtocolInterval Last {
			get {
				return intervalList.Last;
			}
			set {
				intervalList.Last = value;
			}
		}

		public void SetAll(SetAction<IThermalProfileProtocolInterval> setElementAction) {
			intervalList.SetAll(setElementAction);
		}

		public void ChangeAll(ChangeAction<IThermalProfileProtocolInterval> changeElementAction) {
			intervalList.ChangeAll( changeElementAction);
		}

		/// <summary>
		/// Subscriptions go straight to the interval list; removal is skipped once Dispose has
		/// nulled the list.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged {
			add {
				intervalList.CollectionChanged += value;
			}
			remove {
				if(intervalList != null) {
					intervalList.CollectionChanged -= value;
				}
			}
		}

		public event EventHandler<ItemEventArgs<IThermalProfileProtocolInterval>> ElementCollectionChanged {
			add {
				intervalList.ElementCollectionChanged += value;
			}
			remove {
				intervalList.ElementCollectionChanged -= value;
			}
		}

		public IEnumerator GetEnumerator() {
			return  intervalList.GetEnumerator();
		}
		#endregion

		#region KeyAccessibleCollection Members:

		public object[] GetColumnarDataForCollectionKey
			(int index, string key, int[] indexes,
		 string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex) {
			return intervalList.GetColumnarDataForCollectionKey(index, key, indexes,
														 allPropertyKeys, allCollectionKeys, depthIndex);
		}

		/// <summary>
		/// Places this segment's values for the keys at depthIndex first, then appends the interval
		/// list's per-element data, producing one flat row.
		/// </summary>
		public virtual object[] GetColumnarDataForCollectionKeys
			(int[] indexes, string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex) {
			string[] keys = allPropertyKeys[depthIndex];
			object[] objects = GetColumnarDataForPropertyKeys(keys);
			object[] remainingItems = intervalList.GetColumnarElementData(indexes, allPropertyKeys, allCollectionKeys, depthIndex);
				return ArrayOps.Concatenate(objects, remainingItems);
		}

		public object[] GetColumnarElementData(int[] indexes,
			string[][] allPropertyKeys, string[][] allCollectionKeys, int depthIndex) {
			return GetColumnarElementData(intervalList, indexes, allPropertyKeys, allCollectionKeys, depthIndex);
		}

		#endregion

		/// <summary>
		/// Turns any interval change into a change of this segment, so listeners on the segment and
		/// the undo/redo manager see edits made inside the list.
		/// </summary>
		private void IntervalList_Changed(object sender, ElementChangedEventArgs e)
		{
            this.UpdateUndoRedoManager(true);
			OnElementChanged(e);
		}

		#region Object member functions
		public override string ToString() {
			return name;
		}
		#endregion
		/// <summary>
		/// Creates a ramp of the given collection type, links it as the plateau's PreviousRamp, and
		/// appends ramp then plateau so the pair lands at indexes 2k and 2k+1.
		/// </summary>
		public void AddPlateauAndRamp(ThermalProfileProtocolPlateau plateau, CollectionType collectionType, int endPoint)
		{
			ThermalProfileProtocolRamp ramp = new ThermalProfileProtocolRamp(collectionType);
            ramp.ParentSegment = this;
			plateau.PreviousRamp = ramp;

			plateau.ParentSegment = this;
			
			intervalList.Add(ramp);
			intervalList.Add(plateau);
		}

		/// <summary>
		/// Same pairing as the other overload, with a ramp built by its parameterless constructor.
		/// </summary>
		public void AddPlateauAndRamp(IThermalProfileProtocolPlateau plateau)
		{
			ThermalProfileProtocolRamp ramp = new ThermalProfileProtocolRamp();
            ramp.ParentSegment = this;
			plateau.PreviousRamp = ramp;

			plateau.ParentSegment = this;

			intervalList.Add(ramp);
			intervalList.Add(plateau);
		}

		/// <summary>
		/// Here index counts pairs, not intervals: index 2 puts the ramp at 4 and the plateau at 5,
		/// moving later pairs up by two.
		/// </summary>
		public void InsertPlateauAndRamp(int index, IThermalProfileProtocolPlateau plateau)
		{
			ThermalProfileProtocolRamp ramp = new ThermalProfileProtocolRamp();
            ramp.ParentSegment = this;
			plateau.PreviousRamp = ramp;

			plateau.ParentSegment = this;			

			intervalList.Insert(index * 2, ramp);
			intervalList.Insert(index * 2 + 1, plateau);
		}

        /// <summary>
        /// Walks odd indexes 1, 3, 5 and so on, where plateaus sit, linking each plateau to the
        /// ramp just before it and setting both parents; odd entries that are not plateaus are
        /// skipped.
        /// </summary>
        public void UpdatePlateauAndRampModel()
        {
            for (int nInterator = 1; nInterator < this.IntervalList.IntervalCount; nInterator = nInterator + 2)
            {
                var intervalPlateau = this.IntervalList[nInterator] as IThermalProfileProtocolPlateau;

                if (intervalPlateau != null)
                {
                    // The first plateau that already has a parent ends the whole walk, on the
                    // assumption that the rest were linked with it.
                    if(intervalPlateau.ParentSegment != null)
                    {
                        //already done it
                        return;
                    }
                    
                    intervalPlateau.PreviousRamp = this.IntervalList[nInterator - 1] as IThermalProfileProtocolRamp;
                    intervalPlateau.PreviousRamp.ParentSegment = this;
                    intervalPlateau.ParentSegment = this;
                }
            }
        }

		/// <summary>
		/// Finds the ramp's position with Equals and removes the entry after it along with the
		/// ramp; the plateau argument is never compared.
		/// </summary>
		public void RemovePlateauAndRamp(IThermalProfileProtocolPlateau plateau, IThermalProfileProtocolRamp ramp)
		{			
			int tempIndex = -1;
			int index = 0;			
			foreach (IThermalProfileProtocolInterval interval in intervalList)
			{
				if (interval.Equals(ramp))
				{
					tempIndex = index;
					break;
				}
				index++;
			}
			
			if (tempIndex != -1)
			{
				// The plateau goes first; removing the ramp first would shift the plateau down
				// into tempIndex and leave the wrong entry at tempIndex+1.
				intervalList.RemoveAt(tempIndex+1);      //Remove Plateau
				intervalList.RemoveAt(tempIndex);        //Remove Ramp			
			}
			
		}
		
		#region KeyAccessiblePart Members
		/// <summary>
		/// Two key levels: index 0 lists the interval columns and index 1 the segment row. Fresh
		/// arrays are built on every read, so a caller may modify them.
		/// </summary>
		static public string[][] StaticAllPropertyKeys {
			get {
				string[][] ret = new[] {
					// Interval list on columns:
					new[] {ThermalProfileProtocolInterval.INTERVAL_TYPE_KEY,
					ThermalProfileProtocolInterval.COLLECTION_TYPE_KEY,
					ThermalProfileProtocolInterval.ENDPOINT_COUNT_KEY,
					ThermalProfileProtocolInterval.STEP_COUNT_KEY,"Duration In Seconds", 
					"Left Temperature In Degrees",
					"Right Temperature In Degrees",
					"Time Step","Temperature Step" },
					// Segment on rows:
					new[] { NAME_KEY, REQUESTED_CYCLE_COUNT_KEY, INTERVAL_LIST_COUNT_KEY, }	
				};
				return ret;
			}
		}

		public override string[][] AllPropertyKeys {
			get {
				return StaticAllPropertyKeys;
			}
		}

		static public string[][] StaticAllCollectionKeys {
			get {
				string[][] ret = new[] {
					new[] {INDEX_KEY, ELEMENT_KEY}
				};
				return ret;
			}
		}

		public virtual string[][] AllCollectionKeys {
			get {
				return StaticAllCollectionKeys;
			}
		}

		/// <summary>
		/// A null key throws NullReferenceException from key.Equals; any unmatched key throws
		/// DoesNotExecuteException naming the key.
		/// </summary>
		public override object GetColumnarDataForPropertyKey(string key) {
			if (key.Equals(NAME_KEY)) {
				return name;
			}
			if (key.Equals(REQUESTED_CYCLE_COUNT_KEY)) {
				return requestedCycleCount;
			}
			if (key.Equals(INTERVAL_LIST_COUNT_KEY)) {
				return intervalList.Size;
			}
            if (key.Equals(RESOLUTION_KEY))
            {
                return resolution;
            }
            if (key.Equals(SOAK_TIME_KEY))
            {
                return soakTime;
            }	
			throw new DoesNotExecuteException("unknown key (key = " + key + ")");
		}
		#endregion
		
	    #region IXmlSerializable Members

	    public XmlSchema GetSchema() {
			return null;
	    }

	    /// <summary>
	    /// The first Read steps past the current node; attributes are read only when the content
	    /// reached is a ThermalProfileSegment element, and the final Read moves past the segment.
	    /// </summary>
	    public void ReadXml(XmlReader reader) {
		    reader.Read();
		    if ( reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == ThermalProfileSegmentNode) {
				// A missing attribute gives null, and Convert turns null into 0, so an absent
				// cycle count loads as 0 rather than the constructor default. An absent
				// resolution or soak time takes the defaults 0.5 and 1.
				requestedCycleCount = System.Convert.ToInt32(reader[RequestedCycleCountNode]);                
                resolution = reader[ResolutionNode] != null ? System.Convert.ToDouble(reader[ResolutionNode],CultureInfo.InvariantCulture) : 0.5;
                soakTime = reader[SoakTimeNode] != null ? System.Convert.ToInt32(reader[SoakTimeNode]) : 1;
                // Name and SegmentType go through their setters, so loading can mark the undo
                // manager and raise events; the other values are written straight to fields.
                Name = reader[NameNode];
                if (reader["SegmentType"] != null)
                {
                    // "Amp" and "PreAmp" map to Amplification and HotStart; any other value must
                    // be an exact enum name, or Enum.Parse throws.
                    if (reader["SegmentType"] == "Amp")
                    {
                        this.SegmentType = SegmentType.Amplification;
                    }
                    else if (reader["SegmentType"] == "PreAmp")
                    {
                        this.SegmentType = SegmentType.HotStart;
                    }
                    else
                    {
                        this.SegmentType = (SegmentType) Enum.Parse(typeof (SegmentType), reader["SegmentType"]);
                    }
                }
				// The interval list reads its own content from the current reader position, after
				// the segment attributes.
				intervalList.ReadXml(reader);
		    }
		    reader.Read();
	    }

	    public void WriteXml(XmlWriter writer) {
			writer.WriteStartElement(ThermalProfileSegmentNode);
			writer.WriteAttributeString(NameNode, name);
			writer.WriteAttributeString(RequestedCycleCountNode, requestedCycleCount.ToString());
            // Writes the enum name, such as "Amplification", which ReadXml parses back through
            // Enum.Parse.
            writer.WriteAttributeString("SegmentType", this.SegmentType.ToString());

            // Invariant culture, to match the invariant parse in ReadXml, so "0.5" is never
            // written as "0,5".
            writer.WriteAttributeString(ResolutionNode, resolution.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(SoakTimeNode, soakTime.ToString());
            intervalList.WriteXml(writer);
			writer.WriteEndElement();
	    }

		#endregion

        /// <summary>
        /// Uses the loading experiment's key when one is set, otherwise the selected experiment's,
        /// and flags that experiment's "ThermalProfile" manager.
        /// </summary>
        private void UpdateUndoRedoManager(bool isChanged)
        {
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            var experimentKey = string.IsNullOrEmpty(service.LoadComponentsExperimentKey) ? service.SelectedExperimentKey : service.LoadComponentsExperimentKey;
            service.GetUndoRedoManager(experimentKey, "ThermalProfile").IsChanged = isChanged;
        }

        public event EventHandler<Agilent.AriaMx.UndoRedo.NotifyActionEventArgs> NotifyAction;

        /// <summary>
        /// Listeners get the property key and the value before the change; with no subscribers
        /// nothing is raised.
        /// </summary>
        protected void OnNotifyAction(string propertyName, object oldValue)
        {
            if (this.NotifyAction != null)
            {
                this.NotifyAction(this, new Agilent.AriaMx.UndoRedo.NotifyActionEventArgs(propertyName, oldValue));

            }
        }

        /// <summary>
        /// Registers against the selected experiment; this runs inside both constructors, so a
        /// service must be resolvable whenever a segment is built.
        /// </summary>
        public void Register()
        {
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (service != null)
            {
                service.GetUndoRedoManager(service.SelectedExperimentKey, "ThermalProfile").Register(this);
                service.GetUndoRedoManager(service.SelectedExperimentKey, "ThermalProfile").Register(this.intervalList);
            }
        }

        /// <summary>
        /// Uses ClosingExperimentKey rather than SelectedExperimentKey, so it expects the closing
        /// experiment's key to be set when Dispose runs.
        /// </summary>
        public void Unregister()
        {
            var service = ServiceLocator.Current.GetInstance<IExperimentService>();
            if (service != null)
            {
                service.GetUndoRedoManager(service.ClosingExperimentKey, "ThermalProfile").Unregister(this);
                service.GetUndoRedoManager(service.ClosingExperimentKey, "ThermalProfile").Unregister(this.intervalList);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Runs on every Dispose(true) call, even a repeated one, while the interval
                // cleanup below is skipped once the list is null.
                this.Unregister();

                // Dispose all the intervals
                if (intervalList != null)
                {
                    // Detached first, so disposing the intervals below raises no change back
                    // through this segment.
                    intervalList.ElementChanged -= IntervalList_Changed;
                    foreach (IThermalProfileProtocolInterval intervalElement in this.intervalList)
                    {
                        intervalElement.Dispose();
                    }
                    this.intervalList.Dispose();
                    // Nulling the list is what IntervalCount and the CollectionChanged remove
                    // accessor check for.
                    this.intervalList = null;
                }
            }
        }
        #endregion
		
		/// <summary>
		/// The ordered ramp/plateau intervals that the list-style members, XML serialization and
		/// disposal all pass through.
		/// </summary>
		private IntervalList<IThermalProfileProtocolInterval> intervalList;
	}
}
