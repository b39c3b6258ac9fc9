/*
 * Event arguments for changes to protocol segments, plus the collection-type change of a single
 * interval. The segment classes derive from an empty abstract base under ElementChangedEventArgs.
 * Each one carries the old and new value of a resolution, soak time, requested cycle count or
 * name. IntervalCollectionChangedEventArgs derives instead from the interval base, and the
 * interval's CollectionType setter raises it. Every instance is immutable once it is constructed.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup {
	/// <summary>
	/// Lets handlers tell segment changes apart from interval changes by type.
	/// </summary>
	public abstract class ThermalProfileProtocolSegmentEventArgs : ElementChangedEventArgs
	{
		protected ThermalProfileProtocolSegmentEventArgs()
		{}
	}

	/// <summary>
	/// Old and new resolution as doubles; the defaults elsewhere are 0.2 and 0.5.
	/// </summary>
	public class ResolutionChangedEventArgs : ThermalProfileProtocolSegmentEventArgs
	{
		private readonly double oldResolution;
		private readonly double newResolution;
		
		public ResolutionChangedEventArgs(double oldResolution, double newResolution)
		{
			this.oldResolution = oldResolution;
			this.newResolution = newResolution;
		}

		public double OldResolution
		{
			get { return oldResolution; }
		}

		public double NewResolution
		{
			get { return newResolution; }
		}
	}

	/// <summary>
	/// Old and new soak time, as integers.
	/// </summary>
	public class SoakTimeChangedEventArgs : ThermalProfileProtocolSegmentEventArgs
	{
		private readonly int oldSoakTime;
		private readonly int newSoakTime;
		
		public SoakTimeChangedEventArgs(int oldSoakTime, int newSoakTime)
		{
			this.oldSoakTime = oldSoakTime;
			this.newSoakTime = newSoakTime;
		}

		public int OldSoakTime
		{
			get { return oldSoakTime; }
		}

		public int NewSoakTime
		{
			get { return newSoakTime; }
		}
	}

	/// <summary>
	/// Old and new requested cycle count.
	/// </summary>
	public class NumberOfCyclesRequestedChangedEventArgs : ThermalProfileProtocolSegmentEventArgs
	{
		private readonly int oldNumberOfCyclesRequested;
		private readonly int newNumberOfCyclesRequested;

		public NumberOfCyclesRequestedChangedEventArgs(int oldNumberOfCyclesRequested,
			int newNumberOfCyclesRequested)
		{
			this.oldNumberOfCyclesRequested = oldNumberOfCyclesRequested;
			this.newNumberOfCyclesRequested = newNumberOfCyclesRequested;
		}

		public int OldNumberOfCyclesRequested
		{
			get { return oldNumberOfCyclesRequested; }
		}

		public int NewNumberOfCyclesRequested
		{
			get { return newNumberOfCyclesRequested; }
		}
	}

	/// <summary>
	/// Old and new segment name; either may be null, since nothing checks them.
	/// </summary>
	public class SegmentNameChangedEventArgs : ThermalProfileProtocolSegmentEventArgs
	{
		private readonly string oldName;
		private readonly string newName;

		public SegmentNameChangedEventArgs(string oldName, string newName)
		{
			this.oldName = oldName;
			this.newName = newName;
		}

		public string OldName
		{
			get { return oldName; }
		}

		public string NewName
		{
			get { return newName; }
		}
	}

	/// <summary>
	/// Raised with the value held before and the value held after a real change, because equal
	/// assignments return earlier.
	/// </summary>
	public class IntervalCollectionChangedEventArgs : ThermalProfileProtocolIntervalEventArgs
	{
		private readonly CollectionType oldCollectionType;
		private readonly CollectionType newCollectionType;

		public IntervalCollectionChangedEventArgs(CollectionType oldCollectionType, 
			CollectionType newCollectionType)
		{
			this.oldCollectionType = oldCollectionType;
			this.newCollectionType = newCollectionType;
		}

		public CollectionType OldCollectionType
		{
			get { return oldCollectionType; }
		}

		public CollectionType NewCollectionType
		{
			get { return newCollectionType; }
		}
	}

}
