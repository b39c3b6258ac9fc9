/*
 * Presents one row of the threshold-cycle table, identified by a plate, well and dye index. The
 * dye name and the Ct value are not stored here. Each read looks them up again, the name from the
 * multi-plate model and the value from the amplification helper's ThresholdCycleData. The
 * highlight, mouse-over and visibility flags are plain stored state that raise PropertyChanged, so
 * a bound grid can follow them.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using System;
    using System.ComponentModel;

    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

    /// <summary>
    /// 
    /// ThresholdCycleDataPresenter - Threshold Cycle Table Data grid Presenter ... 
    /// </summary>          
    public class ThresholdCycleDataPresenter : IThresholdCycleDataPresenter
    {

        /// <summary>
        /// Its ThresholdCycleData is indexed as [WellIndex, DyeIndex]; the plate index is not part
        /// of that lookup.
        /// </summary>
        private AmplificationPlotsScreenHelper m_amplificationPlotsScreenHelper;
        /// <summary>
        /// Indexed by PlateIndex to reach that plate's protocol, which DyeName reads.
        /// </summary>
        private Agilent.AriaMx.ModelNew.PlateRun.MultiPlateRunScreenSetModel m_multiPlateModel;
        private bool m_visible;
        private Infrastructure.IAnalysisWellData m_analysisWellData;
        
        private bool m_isHighlighted;
        private bool m_isVisibleBeforeHighlighted;
        private bool m_isMouseOver;

        /// <summary>
        /// The indexes are stored without range checks. An out-of-range value fails only later,
        /// when DyeName or CTValue reads it.
        /// </summary>
        public ThresholdCycleDataPresenter( Agilent.AriaMx.ModelNew.PlateRun.MultiPlateRunScreenSetModel multiPlateModel, AmplificationPlotsScreenHelper amplificationPlotsScreenHelper, int plateIndex, int wellIndex, int dyeIndex )
        {
            m_multiPlateModel = multiPlateModel;
            m_amplificationPlotsScreenHelper = amplificationPlotsScreenHelper;

            PlateIndex = plateIndex;
            WellIndex = wellIndex;
            DyeIndex = dyeIndex;

            m_isHighlighted = false;
            m_isVisibleBeforeHighlighted = false;
            m_isMouseOver = false;
        }

        public int PlateIndex{ get; private set; }
        public int WellIndex{ get; private set; }
        public int DyeIndex{ get; private set; }
        /// <summary>
        /// Read fresh on every get through plate, protocol, well and dye, so it always shows the
        /// current dye assignment. No change notification is raised when that assignment changes.
        /// </summary>
        public string DyeName { get { return m_multiPlateModel[PlateIndex].PlateSetupScreenModel.PlateProtocol[WellIndex][DyeIndex].AssignedDyeName; } }

        // Visible - indicates whether this presenter is visible in the results
        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                // Raises PropertyChanged on every set, even when the value is unchanged, unlike
                // the three flags below.
                m_visible = value;
                OnPropertyChanged ("Visible");
            }
        }

        public Infrastructure.IAnalysisWellData AnalysisWellData
        {
            get
            {
                return m_analysisWellData;
            }
            set
            {
                m_analysisWellData = value;
                OnPropertyChanged( "AnalysisWellData" );
            }
        }

        public double CTValue 
        {
            get                       //0 based cycle numbers
            {
                // NaN stands for no Ct when the helper has no threshold data. Callers must test
                // for it with double.IsNaN, because NaN never compares equal to itself.
                double ctValue = double.NaN;

                if (m_amplificationPlotsScreenHelper.ThresholdCycleData != null)
                {
                    // The stored cycles count from 0, so 1 is added to give a 1-based cycle
                    // number. For example, a stored 22.4 is shown as 23.4. The property raises no
                    // notification of its own, so consumers must re-read it when the threshold
                    // data changes.
                    ctValue = m_amplificationPlotsScreenHelper.ThresholdCycleData[WellIndex, DyeIndex] + 1d;
                }

                return ctValue;
            }
        }

        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is highlighted.
        /// </summary>
        /// <value>
        ///     True if this instance is highlighted, false if not.
        /// </value>
        public bool IsHighlighted
        {
            get
            {
                return m_isHighlighted;
            }
            set
            {
                // Notifies only on an actual change, so repeatedly setting the same value does not
                // trigger a redraw.
                if (m_isHighlighted != value)
                {
                    m_isHighlighted = value;
                    OnPropertyChanged("IsHighlighted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating is visible before highlighted.
        /// </summary>
        /// <value>
        ///     True if is visible before highlighted is true.
        /// </value>
        public bool IsVisibleBeforeHighlighted
        {
            get
            {
                return m_isVisibleBeforeHighlighted;
            }
            set
            {
                if (m_isVisibleBeforeHighlighted != value)
                {
                    m_isVisibleBeforeHighlighted = value;
                    OnPropertyChanged("IsVisibleBeforeHighlighted");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating is mouse over.
        /// </summary>
        /// <value>
        ///     True if is mouse over is true.
        /// </value>
        public bool IsMouseOver
        {
            get
            {
                return m_isMouseOver;
            }
            set
            {
                if (m_isMouseOver != value)
                {
                    m_isMouseOver = value;
                    OnPropertyChanged("IsMouseOver");
                }
            }
        }

#pragma warning disable 67
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<ElementChangedEventArgs> ElementChanged;
#pragma warning restore 67

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


        /// <summary>
        /// Passes on the caller's sender as given, not this presenter, so handlers see whichever
        /// element the caller names.
        /// </summary>
        protected void OnElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (this.ElementChanged != null)
            {
                this.ElementChanged(sender, e);
            }
        }

        /// <summary>
        /// Example: plate 0, well 5, dye 2 gives 100000 + 500 + 2 = 100502. Codes stay distinct
        /// only while DyeIndex is below 100 and WellIndex is below 1000. Past that, fields spill
        /// into each other; for instance, well 1 with dye 100 gives the same code as well 2 with
        /// dye 0.
        /// </summary>
        public override int GetHashCode()
        {
            // this should produce a unique value for every (WellIndex, DyeIndex) combination
            return 100000*(PlateIndex+1) + 100 * WellIndex + DyeIndex;
        }

        #region IKeyAccessibleElement Operations

        public string[][] AllPropertyKeys
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public object GetColumnarDataForPropertyKey(string key)
        {
            throw new NotImplementedException();
        }

        public object[] GetColumnarDataForPropertyKeys(string[] keys)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
