/*
 * Defines typed lists of intervals and segments built on ElementList, each exposing its element
 * count under its own name, plus a boolean segment list that serves as a selection model. The
 * count properties and setters only forward to ElementCount and SetElementCount, so resizing
 * follows whatever ElementList does. Static ChangeAction fields set every element of a boolean
 * list to true or to false. ShallowThermalProfileSelectionModel uses them for SelectAll and
 * DeselectAll, and DefaultGenerateAction creates it with a generator that returns false.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.AriaMx.ModelNew.Generic.ThermalProfile
{
    #region InterfaceList
    public interface IIntervalList<TInterval> : GeneralNew.IElementList<TInterval>
    {
        int IntervalCount { get; set; }
        void SetIntervalCount(int newCount);

    }

    public interface ISegmentList<TSegment> : GeneralNew.IElementList<TSegment>
    {
        int SegmentCount { get; set; }
        void SetSegmentCount(int newCount);

    }
    #endregion InterfaceList


    public class IntervalList<TInterval> : GeneralNew.ElementList<TInterval>, IIntervalList<TInterval>
    {
        #region PropertyMembers

        public int IntervalCount
        {
            get
            {
                return ElementCount;
            }
            set
            {
                SetIntervalCount(value);
            }
        }

        #endregion

        #region Methods

        public void SetIntervalCount(int newCount)
        {
            SetElementCount(newCount);
        }

        /// <summary>
        /// Delegates to IndexOf on the list field inherited from ElementList.
        /// </summary>
        public int IndexOf(TInterval item)
        {
            return this.list.IndexOf(item);
        }

        #endregion

        #region CommonUsedFunctions
        /// <summary>
        /// Writes each element through the indexer rather than rebuilding the list, so the element
        /// count stays the same; an empty list is left unchanged.
        /// </summary>
        public static readonly GeneralNew.ChangeAction<IIntervalList<bool>> changeListElementsToFalse =
            delegate(IIntervalList<bool> list)
            {
                for (int i = 0; i < list.ElementCount; i++)
                    list[i] = false;
            };

        /// <summary>
        /// Same loop as above, but it writes true into each existing element.
        /// </summary>
        public static readonly GeneralNew.ChangeAction<IIntervalList<bool>> changeListElementsToTrue =
            delegate(IIntervalList<bool> list)
            {
                for (int i = 0; i < list.ElementCount; i++)
                    list[i] = true;
            };
        #endregion
    }

    public class SegmentList<TSegment> : GeneralNew.ElementList<TSegment>, ISegmentList<TSegment>
    {
        #region static & constants

        public const int APP_DEFAULT_SEGMENT_COUNT = 0;
        public const int APP_DEFAULT_INTERVAL_COUNT = 0;

        public const int MAX_PLATEAU = 4;
        public const int MAX_SEGMENT = 6;
        #endregion

        #region PropertyMembers

        public int SegmentCount
        {
            get
            {
                return ElementCount;
            }
            set
            {
                SetSegmentCount(value);
            }
        }

        #endregion

        #region Methods

        public void SetSegmentCount(int newCount)
        {
            SetElementCount(newCount);
        }

        #endregion

        #region CommonUsedFunctions
        /// <summary>
        /// Typed on SegmentList&lt;bool&gt; rather than on an interface, so
        /// ShallowThermalProfileSelectionModel, which derives from SegmentList&lt;bool&gt;, can be
        /// passed to it directly.
        /// </summary>
        public static readonly GeneralNew.ChangeAction<SegmentList<bool>> changeListElementsToFalse =
               delegate(SegmentList<bool> list)
               {
                   for (int i = 0; i < list.ElementCount; i++)
                       list[i] = false;
               };

        public static readonly GeneralNew.ChangeAction<SegmentList<bool>> changeListElementsToTrue =
               delegate(SegmentList<bool> list)
               {
                   for (int i = 0; i < list.ElementCount; i++)
                       list[i] = true;
               };

        #endregion
    }


    public class ShallowThermalProfileSelectionModel : SegmentList<bool>
    {
        #region CommonUsedFunctions
        /// <summary>
        /// Each call builds a new model and hands InitializeDefault a generator that returns false
        /// every time it is called.
        /// </summary>
        public static readonly GeneralNew.GenerateAction<ShallowThermalProfileSelectionModel> DefaultGenerateAction =
            delegate()
            {
                ShallowThermalProfileSelectionModel selection = new ShallowThermalProfileSelectionModel();
                GeneralNew.GenerateAction<bool> generateElementAction =
                    delegate()
                    {
                        return false;
                    };
                selection.InitializeDefault(generateElementAction);

                return selection;
            };
        #endregion

        #region Methods

        /// <summary>
        /// Reads the flag through the list indexer, so the valid index range is whatever
        /// ElementList enforces.
        /// </summary>
        public bool IsSelected(int segmentIndex)
        {
            return this[segmentIndex];
        }

        /// <summary>
        /// Sets the flag of every existing segment to true without changing the segment count.
        /// </summary>
        public void SelectAll()
        {
            changeListElementsToTrue(this);
        }

        /// <summary>
        /// Sets the flag of every existing segment to false without changing the segment count.
        /// </summary>
        public void DeselectAll()
        {
            changeListElementsToFalse(this);
        }
        #endregion


    }
}
