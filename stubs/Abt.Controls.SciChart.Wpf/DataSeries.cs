// A stand-in for the SciChart 1.x WPF chart library, written for this project: data series that
// keep the values appended to them.
using System.Collections.Generic;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// A series of data.
    /// </summary>
    public interface IDataSeries
    {
        /// <summary>
        /// The name of the series.
        /// </summary>
        string SeriesName { get; set; }

        /// <summary>
        /// Whether any point was appended.
        /// </summary>
        bool HasValues { get; }
    }

    /// <summary>
    /// A series of X and Y values.
    /// </summary>
    public interface IDataSeries<TX, TY> : IDataSeries
    {
        /// <summary>
        /// Appends one point (the first Y value is kept).
        /// </summary>
        void Append(TX x, params TY[] y);

        /// <summary>
        /// Appends points (the first Y column is kept).
        /// </summary>
        void Append(IEnumerable<TX> x, params IEnumerable<TY>[] y);
    }

    /// <summary>
    /// A series of X and Y values.
    /// </summary>
    public class DataSeries<TX, TY> : IDataSeries<TX, TY>
    {
        private readonly List<TX> m_xValues = new List<TX>();
        private readonly List<TY> m_yValues = new List<TY>();

        /// <summary>
        /// The name of the series.
        /// </summary>
        public string SeriesName { get; set; }

        /// <summary>
        /// Whether any point was appended.
        /// </summary>
        public bool HasValues
        {
            get { return m_xValues.Count > 0; }
        }

        /// <summary>
        /// Appends one point (the first Y value is kept).
        /// </summary>
        public void Append(TX x, params TY[] y)
        {
            m_xValues.Add(x);
            m_yValues.Add(y[0]);
        }

        /// <summary>
        /// Appends points (the first Y column is kept).
        /// </summary>
        public void Append(IEnumerable<TX> x, params IEnumerable<TY>[] y)
        {
            m_xValues.AddRange(x);
            m_yValues.AddRange(y[0]);
        }
    }

    /// <summary>
    /// A series of X and Y values, one Y per X.
    /// </summary>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
    {
    }

    /// <summary>
    /// The data series of a surface.
    /// </summary>
    public interface IDataSeriesSet
    {
        /// <summary>
        /// The number of series.
        /// </summary>
        int Count { get; }
    }

    /// <summary>
    /// The data series of a surface.
    /// </summary>
    public class DataSeriesSet<TX, TY> : List<IDataSeries<TX, TY>>, IDataSeriesSet
    {
    }
}
