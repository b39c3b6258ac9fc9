/*
 * Stores text report data as vectors of doubles, each keyed by plate index, replicate symbol and
 * optical path index. TextReportAnalysisData holds one vector with its three indexes, and its
 * Clone copies the values into a new DataDoubleVector. TextReportDataCollection maps the key that
 * AnalysisUtil.GetKey builds from the three indexes to one such object. Add appends a value to an
 * existing entry or creates a new one, and the indexer checks that an assigned object's own
 * indexes match the key. Cloning the collection clones each entry and inserts it through the
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Model.Analysis.Results
{
    public class TextReportAnalysisData : ResultDataBase
    {
        /// <summary>
        /// Backing field for PathIndex, written only through its range-checked setter.
        /// </summary>
        int m_pathIndex;

        #region Constructors

        /// <summary>
        /// This constructor is used by the object initializer in TextReportDataCollection.Add;
        /// until PathIndex is assigned, the field stays 0.
        /// </summary>
        public TextReportAnalysisData()
            : base()
        {
        }

        public TextReportAnalysisData(int plateIndex, int replicateSymbol, int pathIndex, IDataDoubleVector data)
            : base()
        {
            this.PlateIndex     = plateIndex;
            this.ReplicateSymbol = replicateSymbol;
            this.PathIndex      = pathIndex;
            this.Data           = data;
        }

        #endregion

        #region Properties

        public int ReplicateSymbol { get; set; }
        
        public int PathIndex
        {
            get { return m_pathIndex; }
            set
            {
                // Only path indexes 0 through 5 are accepted; for example, 6 or -1 throws, and the
                // field keeps its old value.
                if (value < 0 || value >= 6)
                    throw new ArgumentOutOfRangeException("Optical path index is out of range.");
                m_pathIndex = value;
            }
        }

        public IDataDoubleVector Data { get; set; }

        #endregion
        /// Returns a new object that is a clone of the calling object.
        ///
        public TextReportAnalysisData Clone()
        {
            DataDoubleVector newData = null;

            // A null Data stays null in the clone instead of becoming an empty vector.
            if (Data != null)
            {
                newData = new DataDoubleVector();
                // Data is enumerated through IEnumerable, and each double is copied into the new
                // vector, so the clone does not share storage with the original.
                foreach (double val in (IEnumerable)Data)
                {
                    newData.Add(val);
                }
            }

            // Going through the constructor runs the PathIndex range check again.
            return new TextReportAnalysisData(this.PlateIndex, this.ReplicateSymbol, this.PathIndex, newData);
        }
    }

    public class TextReportDataCollection
    {
        #region Fields

        /// <summary>
        /// The key is the single int that AnalysisUtil.GetKey builds from plate, replicate and
        /// path, so there is one entry per combination.
        /// </summary>
        Dictionary<int, TextReportAnalysisData> m_textReportDataList;

        #endregion

        #region Constructors

        public TextReportDataCollection():
            base()
        {
            m_textReportDataList         = new Dictionary<int, TextReportAnalysisData>();
        }

        #endregion

        public TextReportAnalysisData this[int plateIndex, int replicateSymbol, int pathIndex]
        {
            get
            {
                // A missing combination returns null instead of throwing.
                int key = AnalysisUtil.GetKey(plateIndex, replicateSymbol, pathIndex);
                if (m_textReportDataList.ContainsKey(key))
                    return m_textReportDataList[key];
                return null;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("Cannot assign a null value.");

                // The value's own indexes must equal the indexer arguments, so the key and the
                // object's contents cannot disagree.
                if (plateIndex != value.PlateIndex ||
                    replicateSymbol != value.ReplicateSymbol ||
                    pathIndex != value.PathIndex)
                {
                    throw new ArgumentException("Value of one of the member variable of TextReportAnalysisData object is invalid");
                }

                int key = AnalysisUtil.GetKey(plateIndex, replicateSymbol, pathIndex);
                // An existing entry is replaced, not merged.
                if (m_textReportDataList.ContainsKey(key))
                    m_textReportDataList[key] = value;
                else
                    m_textReportDataList.Add(key, value);
            }
        }

        /// <summary>
        /// For example, Add(0, 1, 2, 5.0) followed by Add(0, 1, 2, 7.5) leaves one entry whose Data
        /// holds 5.0 and then 7.5.
        /// </summary>
        public void Add(int plateIndex, int replicateSymbol, int pathIndex, double value)
        {
            int key = AnalysisUtil.GetKey(plateIndex, replicateSymbol, pathIndex);
            if (m_textReportDataList.ContainsKey(key))
            {
                m_textReportDataList[key].Data.Add(value);
                return;
            }

            // The PathIndex setter validates the path here, so an out-of-range path throws before
            // anything is added to the dictionary.
            TextReportAnalysisData textData = new TextReportAnalysisData()
                {
                    PlateIndex      = plateIndex,
                    ReplicateSymbol       = replicateSymbol,
                    PathIndex       = pathIndex,
                    Data            = new DataDoubleVector{value}
                };

            m_textReportDataList.Add(key, textData);
        }

        public void Clear()
        {
            m_textReportDataList.Clear();
        }

        public TextReportDataCollection Clone()
        {
            var clone = new TextReportDataCollection();
            TextReportAnalysisData textReportData, clonedData;
            foreach(var key in m_textReportDataList.Keys)
            {
                textReportData = m_textReportDataList[key];
                clonedData = null;
                if (textReportData != null)
                    clonedData = textReportData.Clone();
                // Inserting through the indexer runs the index consistency check on each cloned
                // entry.
                clone[clonedData.PlateIndex, clonedData.ReplicateSymbol, clonedData.PathIndex] = clonedData;
            }

            return clone;
        }
    }
}
