/*
 * Maps between a flat interval index that runs across the whole protocol and the pair (segment
 * number, interval number within that segment). The constructor walks the segments in order and
 * builds three tables. One holds each segment's starting offset. Two parallel tables hold one
 * entry per interval, giving its segment and its position inside that segment. After construction
 * the lookups only index into these tables, with no range checks.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.ThermalProfile;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;
using Microsoft.Practices.ServiceLocation;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup {
	public class IntervalIndexConverter : IIntervalIndexConverter
	{
		/// <summary>
		/// Entry i is the absolute index of the first interval of segment i, which is the number of
		/// intervals in all earlier segments.
		/// </summary>
		private readonly Math.IntegerVector offsetToSegment;
		/// <summary>
		/// Parallel to relativeIntervalIndex, with one entry per interval in protocol order.
		/// </summary>
		private readonly Math.IntegerVector segmentIndex;
		private readonly Math.IntegerVector relativeIntervalIndex;

		public IntervalIndexConverter(IThermalProfileProtocolModel thermalProfileProtocolModel)
		{
			offsetToSegment = new Math.IntegerVector();
			segmentIndex = new Math.IntegerVector();
			relativeIntervalIndex = new Math.IntegerVector();

			// now create the viewable vectors

			// adjust to total interval count
			int segments = thermalProfileProtocolModel == null ?
				0 :
				thermalProfileProtocolModel.SegmentCount;

			offsetToSegment = new Math.IntegerVector(segments);
			int totalCount = 0;
			for (int segNumber = 0; segNumber < segments; segNumber++)
			{
				offsetToSegment.Add(totalCount);

				IThermalProfileProtocolSegment seg = thermalProfileProtocolModel[segNumber];
				if (seg == null)
				{
					// Building stops at the first null segment, so later segments get no offset
					// and no intervals, and TotalIntervalCount counts only the segments before it.
					return;
				}

				var intervalCount = seg.IntervalCount;
				for (int intNumber = 0; intNumber < intervalCount; intNumber++)
				{
					segmentIndex.Add(segNumber);
					relativeIntervalIndex.Add(intNumber);
					totalCount++;
				}
			}
		}

		public int TotalIntervalCount
		{
			get { return segmentIndex.Length; }
		}	

		#region public methods

		public int GetAbsoluteIntervalIndex(int segmentNumber, int relativeIntervalNumber)
		{
			// With segment 0 holding 2 intervals, segment 1 has offset 2, so (1, 1) gives 2 + 1 =
			// 3; the result is not checked against the segment's interval count.
			return offsetToSegment[segmentNumber] + relativeIntervalNumber;
		}

		public int GetSegmentIndex(int absoluteIntervalIndex)
		{
			return segmentIndex[absoluteIntervalIndex];
		}

		public int GetIntervalIndex(int absoluteIntervalIndex)
		{
			return relativeIntervalIndex[absoluteIntervalIndex];
		}
		#endregion public methods
	}
}
