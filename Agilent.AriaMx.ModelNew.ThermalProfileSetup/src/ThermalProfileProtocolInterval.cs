/*
 * Holds the shared default values for building protocols, and the abstract base class for plateaus
 * and ramps. An interval keeps its collection type, its endpoint count and its parent segment. A
 * collection-type change first sends the old value to the undo/redo hook (NotifyAction) and then
 * raises an element-change event. Each interval registers itself with the selected experiment's
 * "ThermalProfile" undo/redo manager when it is built, and Dispose unregisters it under the
 * closing experiment's key. It serializes to one element with two integer attributes, and it
 * returns its values by string key to fill a table.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup {
	/// <summary>
	/// Empty abstract base for protocol-level change arguments, deriving directly from EventArgs.
	/// </summary>
	public abstract class ThermalProfileProtocolChangedEventArgs : EventArgs
	{
		protected ThermalProfileProtocolChangedEventArgs()
		{}
	}

	/// <summary>
	/// Durations are in seconds and temperatures in degrees Celsius, as the inline comments mark;
	/// the string constants are segment names and insertion positions.
	/// </summary>
	public class ThermalProfileData
	{
		public const string BeginingSegment = "Beginning of the segment";
		public const string EndSegment = "End of the segment";
		public const string BeforePlateau = "Before the selected plateau";
		public const string AfterPlateau = "After the selected plateau";
		
		public const string AmpTwoStepSegment = "Amp. 2-Step";
		public const string AmpThreeStepSegment = "Amp. 3-Step";
		public const string HotStartSegment = "Hot Start";
		public const string MeltSegment = "Melt";
		public const string RTSegment = "RT";
		public const string UDGSegment = "UDG (DNA)"; 

		public const int DefaultRTStepPlateauDuration = 600; // 10 minutes
		public const int DefaultPreAmpPlateauDuration = 180; // 3 minutes
		public const int DefaultAmpSegmentFirstDuration = 5; // seconds
		public const int DefaultAmpSegmentSecondDuration = 10; // seconds
		// duration for the second step of three step Amp segment: 
		public const int DefaultAmpSegment3StepSecondDuration = 10; // seconds

		public const int DefaultAmpSegmentThirdDuration = 10; // seconds

		public const int DefaultMeltSegmentFirstDuration = 30; // seconds
		public const int DefaultMeltSegmentSecondDuration = 30; // seconds
		public const int DefaultMeltSegmentThirdDuration = 30; // seconds

		public const int DefaultPlateReadPreAmpSegmentDuration = 10; // seconds

		public const int PreAmpSegmentTemperatue = 95; // celsius
		public const int RTStepSegmentTemperatue = 50; // celsius
		public const int DefaultTemperature = 25; // celsius
		public const int AmpSegmentFirstTemperature = 95; // celsius
		public const int AmpSegmentSecondTemperature = 60; // celsius
		// default temperature for the second step of three step Amp 
		// segment:
		public const int AmpSegment3StepSecondTemperature = 60;

		public const int AmpSegmentThirdTemperature = 72; // celsius
		public const int MeltSegmentFirstTemperature = 95; // celsius
		public const int MeltSegmentSecondTemperature = 65; // celsius
		public const int MeltSegmentThirdTemperature = 95; // celsius

		public const int PreAmpSegmentCycles = 1; 
		public const int AmpSegmentCycles = 40; 
		public const int SegmentCycles = 120; 
		public const int MeltSegmentCycles = 1;

		// qualification test on the detector 
		public const int DefaultHotStartDuration = 180;
		public const int DefaultHotStartTemperature = 95;
		public const int DefaultHotStartCycles = 1;

		public const int DefaultUDGDuration = 120;
		public const int DefaultUDGTemperature = 50;
		public const int DefaultUDGCycles = 1;

		public const int DefaultRTDuration = 1800;
		public const int DefaultRTTemperature = 48;
		public const int DefaultRTCycles = 1;

		public const int DefaultUDGWithHotStartCycles = 1;

		public const int DefaultRTWithHotStartCycles = 1;

		public const int DefaultAmpCycles = 40;

		// The default values for the 3-step amplification:
		// 2
		public const int DefaultThreeStepAmpSecondStepDuration = 10;
		public const int DefaultThreeStepAmpSecondStepTemperature = 55;
		// 3
		public const int DefaultThreeStepAmpThirdStepDuration = 6;
		public const int DefaultThreeStepAmpThirdStepTemperature = 72;

		public const int DefaultAlleleFluorescentProbeAmpFirstStepDuration = 5;
		public const int DefaultAlleleFluorescentProbeAmpFirstStepTemperature = 95;
		public const int DefaultAlleleFluorescentProbeAmpSecondStepDuration = 10;
		public const int DefaultAlleleFluorescentProbeAmpSecondtStepTemperature = 60;

		public const int DefaultQualificationTestAmpSecondStepTemperature = 60;
		public const int DefaultQualificationTestAmpSecondStepDuration = 15;
		// This was updated from 360 (6 minutes) to 180 seconds as the hot start is 3 min.
		public const int DefaultQualificationTestHotStartDuration = 180;

		public const double DefaultHRMResolution = 0.2;
		public const double DefaultNormalResolution = 0.5;
		public const int DefaultHRMSoakTime = 10;
		public const int DefaultNormalSoakTime = 5;

	}

	public abstract class ThermalProfileProtocolInterval : Element,
		IThermalProfileProtocolInterval, IXmlSerializable, IDisposable, INotifyAction
	{
		/// <summary>
		/// A single instance shared by every collection-type change notification, because it holds
		/// nothing but the property name.
		/// </summary>
		private static readonly PropertyChangedEventArgs intervalCollectionChangedEventArgs =
			new PropertyChangedEventArgs("CollectionType");
		/// <summary>
		/// These names are the XML element and attribute names; renaming any of them stops saved
		/// intervals from loading, since ReadXml matches them exactly.
		/// </summary>
		private const string ThermalProfileIntervalNode = "ThermalProfileInterval";
		private const string CollectionTypeNode = "CollectionType";
		private const string EndpointCountNode = "EndpointCountNode";

		/// <summary>
		/// Also reported in the table under STEP_COUNT_KEY.
		/// </summary>
		public abstract int StepCount { get; }

		#region data attributes
		protected CollectionType collectionType;
		// parent cannot be set during construction, only upon addition
		// or removal from the plateau (its probably wise to remove this
		// constraint)
		private IThermalProfileProtocolSegment parentSegment;
		// used during experiment creation:
		protected int endpointCount = 1;
		/// <summary>
		/// The four keys make up the single group in StaticAllPropertyKeys, and
		/// GetColumnarDataForPropertyKey matches on them.
		/// </summary>
		public static string INTERVAL_TYPE_KEY = "Interval Type";
		public static string COLLECTION_TYPE_KEY = "Collection Type";
		public static string ENDPOINT_COUNT_KEY = "Endpoint Count";
		//we need step count in data table for detector calibration
		public static string STEP_COUNT_KEY = "Step Count";
		#endregion data attributes

		#region private constructors
		/// <summary>
		/// The endpointCount field initializer (1) runs before this body, and Register runs before
		/// collectionType is assigned.
		/// </summary>
		protected ThermalProfileProtocolInterval()
		{
			Register();
			collectionType = CollectionType.None;
			AssertInvariant();
		}

		protected ThermalProfileProtocolInterval(CollectionType collectionType)
		{
			Register();
			this.collectionType = collectionType;
			AssertInvariant();
		}
		#endregion private constructors

		/// <summary>
		/// None requires zero endpoints and End requires at least one; any other collection type is
		/// not checked.
		/// </summary>
		private void AssertInvariant()
		{
			if (collectionType == CollectionType.None)
			{
				Agilent.AriaMx.Util.AssertOps.IsTrue(endpointCount == 0, endpointCount, 0);
			}
			else if (collectionType == CollectionType.End)
			{
				Agilent.AriaMx.Util.AssertOps.IsTrue(endpointCount > 0, endpointCount, 0);
			}
		}

		#region public properties
		
		public IThermalProfileProtocolSegment ParentSegment
		{
			get { return parentSegment; }
			// Setting a plateau's parent passes the same segment to its preceding ramp, so the
			// pair always shares a segment; a ramp does not pass it on.
			set
			{
				parentSegment = value;

				// set the parent segment of the preceeding ramp
				if (!(this is IThermalProfileProtocolPlateau))
					return;
				IThermalProfileProtocolPlateau plateau = (IThermalProfileProtocolPlateau)this;
				if (plateau.PreviousRamp != null)
				{
					plateau.PreviousRamp.ParentSegment = value;
				}
			}
		}
		 
		public bool IsCollectDataEnabled
		{
			get
			{
				return this.collectionType != CollectionType.None;
			}
		}

		public CollectionType CollectionType
		{
			get { return collectionType; }
			// this is used in the kludge (see the IThermalProfileProtocolModel interface definition)
			set
			{
				// Assigning the current value returns early, so it creates no undo entry and
				// raises no event.
				CollectionType oldValue = collectionType;
				if (oldValue == value)
					return;

				// The undo hook gets the old value before the field changes, so an undo can
				// restore it.
				OnNotifyAction(CollectionTypeNode, oldValue);

				collectionType = value;
				OnElementChanged(new IntervalCollectionChangedEventArgs(oldValue, collectionType),
				                 intervalCollectionChangedEventArgs);
			}
		}

		public int EndpointCount
		{
			get { return endpointCount; }
		}

		#endregion public properties

		#region KeyAccessibleElement Properties
		/// <summary>
		/// A new array on each call, holding one group of four keys.
		/// </summary>
		public static string[][] StaticAllPropertyKeys
		{
			get
			{
				return new string[][] {
					new string[] {INTERVAL_TYPE_KEY, COLLECTION_TYPE_KEY, ENDPOINT_COUNT_KEY, STEP_COUNT_KEY}
				};
			}
		}
		public override string[][] AllPropertyKeys
		{
			get { return StaticAllPropertyKeys; }
		}
		#endregion properties
	

		/// <summary>
		/// Returns "ramp" or "plateau", the collection type's name, the endpoint count or
		/// StepCount. Any other key throws DoesNotExecuteException, and a null key throws on the
		/// first Equals call.
		/// </summary>
		public override object GetColumnarDataForPropertyKey(string key)
		{
			if (key.Equals(INTERVAL_TYPE_KEY))
			{
				bool isRamp = this is IThermalProfileProtocolRamp;
				return isRamp ? "ramp" : "plateau";
			}

			if (key.Equals(COLLECTION_TYPE_KEY))
			{
				return collectionType.ToString();
			}

			if (key.Equals(ENDPOINT_COUNT_KEY))
			{
				return endpointCount;
			}

			// note that we don't include a "plateauNumber", because we don't
			// call this to get the table
			if (key.Equals(STEP_COUNT_KEY))
			{
				return StepCount;
			}
			throw new DoesNotExecuteException("unknown key (key = " + key + ")");
		}

		public override string ToString()
		{
			string baseString;
			if (this is IThermalProfileProtocolRamp)
				baseString = "Ramp ";
			else
				baseString = "Plateau ";
			// Integer division runs before the addition, so list indices 0 and 1 give "1" and
			// indices 2 and 3 give "2". ParentSegment must be set, or this throws.
			return baseString
			       + (1 + ParentSegment.IntervalList.IndexOf(this) / 2);
		}

		#region IXmlSerializable members

		/// <summary>
		/// Re-implementation of IXmlSerializable interface, returns schema
		/// </summary>
		public virtual XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Re-implementation of IXmlSerializable interface, read the XML
		/// </summary>
		public virtual void ReadXml(System.Xml.XmlReader reader)
		{
			// Steps into the wrapper element and reads both attributes. A missing attribute
			// becomes 0. The fields are set directly, so no undo notification or change event is
			// raised and the invariant is not checked again.
			reader.Read();
			if ((reader.MoveToContent() == XmlNodeType.Element) &&
			    (reader.LocalName == ThermalProfileIntervalNode))
			{
				endpointCount = Convert.ToInt32(reader[EndpointCountNode]);
				collectionType = (CollectionType)Convert.ToInt32(reader[CollectionTypeNode]);
			}
			reader.Read();
		}

		/// <summary>
		/// Re-implementation of IXmlSerializable interface, write the XML
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(ThermalProfileIntervalNode);
			writer.WriteAttributeString(EndpointCountNode, endpointCount.ToString());
			// Stored as the enum's integer, which ReadXml casts back.
			writer.WriteAttributeString(CollectionTypeNode, ((int)collectionType).ToString());
			writer.WriteEndElement();
		}

		#endregion IXmlSerializable members

		#region INotifyAction: the HOOK the undo/redo needs
		public event EventHandler<NotifyActionEventArgs> NotifyAction;

		/// <summary>
		/// The undo/redo manager subscribes to this in Register; without a subscriber, nothing is
		/// recorded.
		/// </summary>
		protected void OnNotifyAction(string propertyName, object oldValue)
		{
			if (NotifyAction != null)
			{
				NotifyAction(this, new NotifyActionEventArgs(propertyName, oldValue));
			}
		}
			
		#endregion INotifyAction members

		#region INotifyAction and thread sharing
		/// <summary>
		/// Looks up the undo/redo manager again on every call, keyed by the currently selected
		/// experiment and the "ThermalProfile" context.
		/// </summary>
		public void Register()
		{
			var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

			// Without an experiment service the interval is never tracked for undo.
			if (experimentService == null)
				return; // can happen during testing

			experimentService.GetUndoRedoManager(
				experimentService.SelectedExperimentKey,
				"ThermalProfile").Register(this);
		}

		public void Unregister()
		{
			var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();

			if (experimentService == null)
				return; // can happen during testing

			// Uses the closing experiment's key rather than the selected one, so intervals can be
			// released while their experiment closes.
			experimentService.GetUndoRedoManager(
				experimentService.ClosingExperimentKey,
				"ThermalProfile").Unregister(this);
		} 
		#endregion INotifyAction members

		#region IDisposable members

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the managed path does work: it leaves undo tracking and drops the parent reference.
		/// With disposing false nothing happens.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Unregister();
				parentSegment = null;
			}
		}

		#endregion IDisposable members
	}
}
