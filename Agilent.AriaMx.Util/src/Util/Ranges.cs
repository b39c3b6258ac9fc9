/*
 * Keeps an ordered list of inclusive integer ranges and builds new Ranges objects from it, either
 * by clipping an added range to a span or by collecting the gaps between the stored ranges within
 * a span. The clipping Add overloads discard anything outside the span, and Invert feeds every gap
 * it finds through that clipping Add. Invert reads the ranges in list order, so its result is the
 * complement only when they are stored ascending and non-overlapping.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.Util
{
    /// <summary>
    /// Ranges
    /// </summary>
    public class Ranges
    {
        #region Fields

        /// <summary>
        /// Order matters because Invert compares neighbouring entries by index, and the indexer
        /// setter can replace an entry in place.
        /// </summary>
        private List<Range> ranges;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Ranges
        /// </summary>
        public Ranges()
        {
            ranges = new List<Range>();
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Count
        /// </summary>
        public int Count
        {
            get
            {
                return ranges.Count;
            }
        }

        /// <summary>
        /// Find the 'i'th range.
        /// </summary>
        /// <param name="index">Index (0 to Count - 1)</param>
        /// <returns>The range.</returns>
        public Range this[int index]
        {
            get
            {
                return ranges[index];
            }

            set
            {
                ranges[index] = value;
            }
        }

        #endregion // Properties

        #region Methods - Add

        /// <summary> Append a range to the list.
        /// </summary>
        public void Add(Range range)
        {
            ranges.Add(range);
        }

        /// <summary> Append a range to the list.
        /// </summary>
        public void Add(int start, int end)
        {
            Add(new Range(start, end));
        }

        /// <summary> Appends intersection of 'range' and 'span' to the Ranges.
        /// </summary>
        public void Add(Range range, Range span)
        {
            int startSpan = span.Start;
            int endSpan = span.End;

            // Both ends are inclusive, so a range that touches the span at a single index is kept;
            // ranges wholly before or after the span add nothing.
            if (range.End < startSpan) { return; }
            if (range.Start > endSpan) { return; }

            // Example: range 3..8 clipped to span 5..10 gives start 5 and end 8, so 5..8 is
            // appended.
            int start = Math.Max(range.Start, startSpan);
            int end = Math.Min(range.End, endSpan);

            Add(start, end);
        }

        /// <summary> See other Add method
        /// </summary>
        public void Add(Range range, int startSpan, int endSpan)
        {
            Add(range, new Range(startSpan, endSpan));
        }

        #endregion  // Methods - Add

        #region Methods

        /// <summary> Invert
        /// </summary>
        /// <param name="startSpan">Inclusive</param>
        /// <param name="endSpan">Inclusive</param>
        /// <returns>The inverted Ranges</returns>
        public Ranges Invert(int startSpan, int endSpan)
        {
            Range span = new Range(startSpan, endSpan);
            return Invert(span);
        }

        /// <summary> Invert
        /// </summary>
        public Ranges Invert(Range span)
        {
            int startSpan = span.Start;
            int endSpan = span.End;
            // Span 0..9 gives length 10; a reversed span such as 5..4 gives 0 and yields an empty
            // result.
            int span_length = endSpan - startSpan + 1;
            if (span_length <= 0) { return new Ranges(); }

            Ranges rv = new Ranges();
            if (Count == 0)
            {
                // With no stored ranges the whole span is uncovered.
                rv.Add(span);
            }
            else
            {
                const int i0 = 0;
                int start = this[i0].Start;
                // Example: ranges 2..3 and 6..7 in span 0..9 give a leading gap 0..1, a middle gap
                // 4..5 and a trailing gap 8..9.
                if (start > startSpan)
                {
                    Range r = new Range(startSpan, this[0].Start - 1);
                    rv.Add(r, span);
                }

                for (int i = 0; i < Count - 1; ++i)
                {
                    Range x = this[i];
                    Range y = this[i + 1];
                    // Adjacent ranges such as 2..3 and 4..5 give start 4 and end 3, so no gap is
                    // added between them.
                    int ranges_start = x.End + 1;        // Exclusive
                    int ranges_end = y.Start - 1;        // Inclusive
                    if (ranges_start <= ranges_end)
                    {
                        Range r = new Range(ranges_start, ranges_end);
                        rv.Add(r, span);
                    }
                }

                int im = Count - 1;
                int end = this[im].End;
                // A last range reaching or passing the span end leaves no trailing gap.
                if (end < endSpan)
                {
                    Range r = new Range(end + 1, endSpan);
                    rv.Add(r, span);
                }
            }

            return rv;
        }

        #endregion // Methods
    }
}
