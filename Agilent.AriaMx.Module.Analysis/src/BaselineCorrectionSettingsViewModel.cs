/*
 * A view model for a dialog that edits baseline-correction start and end cycles for the rows of
 * one plate. Assigning MultiPlateRunScreenSetModel runs Initialize, which builds an
 * AnalysisCriteriaScreenHelper from that model and PlateIndex, shows the helper's presenter
 * collection in the grid through a filtered default view, and listens to each presenter. The grid
 * passes its selection in through the selection-changed command, and that selection is copied into
 * a list. Edits to the start and end spinners are written to every selected row, unless the reset
 * or selection-loading flags are set. Reset restores the adaptive cycles, ApplyAnalysisSettings
 * commits through the helper, and CleanUp detaches the handlers and the grid source.
 */
#region Using directives
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.PlateRun;
using System.ComponentModel;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Collections;
using Agilent.AriaMx.Module.Analysis.Services;
using System.Collections.Generic;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Model.Analysis.Results;
using System.Windows.Input;
using Agilent.AriaMx.Module.Analysis.Models;
#endregion

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// Defines the <see cref="BaselineCorrectionSettingsViewModel" />
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BaselineCorrectionSettingsViewModel : NotificationObject, ICleanable
    {
        #region Constructor
        #endregion

        #region Fields
        /// <summary>
        /// Defines the m_isApplyButtonEnabled
        /// </summary>
        private bool m_isApplyButtonEnabled;

        /// <summary>
        /// Defines the m_isCycleNumericUpDownEnabled
        /// </summary>
        private bool m_isCycleNumericUpDownEnabled;

        /// <summary>
        /// Defines the m_baselineCorrectionStartCycle
        /// </summary>
        private int m_baselineCorrectionStartCycle;

        /// <summary>
        /// Defines the m_baselineCorrectionEndCycle
        /// </summary>
        private int m_baselineCorrectionEndCycle;
        /// <summary>
        /// Upper bound for the cycle spinners, taken from the helper's Cycles in Initialize; the
        /// start and end setters do not clamp against it.
        /// </summary>
        private int m_baselineCorrectionMaxValue;

        /// <summary>
        /// Defines the m_cycleDataGridSelectedItems
        /// </summary>
        private List<BaselineCorrectionDataPresenter> m_cycleDataGridSelectedItems = new List<BaselineCorrectionDataPresenter>();

        /// <summary>
        /// Defines the m_cycleDataGridSelectedItem
        /// </summary>
        private BaselineCorrectionDataPresenter m_cycleDataGridSelectedItem;

        /// <summary>
        /// Defines the m_cycleSource
        /// </summary>
        private ObservableCollection<BaselineCorrectionDataPresenter> m_cycleSource;

        /// <summary>
        /// Defines the m_resetCommand
        /// </summary>
        private RelayCommand m_resetCommand;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the CloseBaselineCorrectionSettingsDialog
        /// </summary>
        public Action CloseBaselineCorrectionSettingsDialog { get; set; }

        /// <summary>
        /// Defines the m_plateRunScreenSetModel
        /// </summary>
        protected SinglePlateRunScreenSetModel m_plateRunScreenSetModel;

        /// <summary>
        /// Defines the m_multiPlateRunScreenSetModel
        /// </summary>
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;

        /// <summary>
        /// Gets or sets the MultiPlateRunScreenSetModel
        /// </summary>
        public MultiPlateRunScreenSetModel MultiPlateRunScreenSetModel
        {
            get { return m_multiPlateRunScreenSetModel; }
            set
            {
                m_multiPlateRunScreenSetModel = value;
                RaisePropertyChanged(() => MultiPlateRunScreenSetModel);
                // Each assignment rebuilds the helper and the grid source, even when the same
                // model is assigned again. Initialize reads PlateIndex, so PlateIndex has to be
                // set before this property.
                Initialize();
            }
        }

        /// <summary>
        /// Defines the m_analysisCriteriaScreenHelper
        /// </summary>
        private AnalysisCriteriaScreenHelper m_analysisCriteriaScreenHelper;

        /// <summary>
        /// Gets or sets the PlateIndex
        /// </summary>
        public int PlateIndex { get; set; }

        /// <summary>
        /// Defines the m_isResetTriggered
        /// </summary>
        private bool m_isResetTriggered;

        /// <summary>
        /// Defines the m_isSelectionChanged
        /// </summary>
        private bool m_isSelectionChanged;

        /// <summary>
        /// Gets the CycleDataGridSelectionChanged
        /// </summary>
        public RelayCommand CycleDataGridSelectionChangedCommand { get; private set; }

        /// <summary>
        /// Gets the CycleDataGridSelectionChanged
        /// </summary>
        public RelayCommand CycleDataGridSelectionChanged
        {
            get
            {
                // Created on first read and then reused; the private setter means only this getter
                // assigns it. The command's parameter is expected to be the grid's selected-items
                // list, as OnSelectionChanged casts it to IList.
                if (CycleDataGridSelectionChangedCommand == null)

                {
                    CycleDataGridSelectionChangedCommand = new RelayCommand(OnSelectionChanged);
                }
                return CycleDataGridSelectionChangedCommand;
            }

        }

        /// <summary>
        /// Gets or sets the CycleDataSource
        /// </summary>
        public ObservableCollection<BaselineCorrectionDataPresenter> CycleDataSource
        {
            get
            {
                return m_cycleSource;
            }
            set
            {
                // A reference-equality check, so reassigning the same collection raises no
                // notification.
                if (m_cycleSource == value)
                {
                    return;
                }

                m_cycleSource = value;
                RaisePropertyChanged(() => CycleDataSource);
            }
        }

        /// <summary>
        /// Gets or sets the CycleDataGrid Selected Item.
        /// </summary>
        public BaselineCorrectionDataPresenter CycleDataGridSelectedItem
        {
            get
            {
                return m_cycleDataGridSelectedItem;
            }

            set
            {
                m_cycleDataGridSelectedItem = value;
                RaisePropertyChanged(() => CycleDataGridSelectedItem);

                // Picking a single row shows its cycles. The selection flag is set, so the start
                // and end setters do not copy this row's values to the whole selected list.
                BaselineCorrectionDataPresenter item = m_cycleDataGridSelectedItem;
                // Null arrives when the grid clears its single selection; the spinners then keep
                // their last values.
                if (item != null)
                {
                    m_isSelectionChanged = true;
                    BaselineCorrectionStartCycle = item.StartCycle;
                    BaselineCorrectionEndCycle = item.EndCycle;
                    // The flag is cleared again so that later spinner edits by the user do reach
                    // the selected rows.
                    m_isSelectionChanged = false;
                }

            }

        }

        /// <summary>
        /// Gets or sets the CycleDataGridSelectedItems
        /// </summary>
        public List<BaselineCorrectionDataPresenter> CycleDataGridSelectedItems
        {
            get
            {
                return m_cycleDataGridSelectedItems;
            }
            set
            {
                // OnSelectionChanged refills the field's list in place, so a list assigned here is
                // the one that later gets cleared and refilled.
                m_cycleDataGridSelectedItems = value;
                RaisePropertyChanged(() => CycleDataGridSelectedItems);
            }
        }

        /// <summary>
        /// Gets the ResetCommand
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                if (m_resetCommand == null)
                {
                    // The command parameter is ignored; reset always acts on
                    // CycleDataGridSelectedItems.
                    m_resetCommand = new RelayCommand((object p) =>
                    {
                        ResetSelectedBaselineCorrectionCycleData();
                    });
                }
                return m_resetCommand;
            }

        }


        /// <summary>
        /// Gets or sets a value indicating whether BaselineCorrectionStartCycle
        /// </summary>
        public int BaselineCorrectionStartCycle
        {
            get { return m_baselineCorrectionStartCycle; }
            set
            {
                // Setting the current value raises nothing and leaves the rows untouched.
                if (value == m_baselineCorrectionStartCycle)
                {
                    return;
                }

                m_baselineCorrectionStartCycle = value;
                RaisePropertyChanged(() => BaselineCorrectionStartCycle);

                // Only user edits are pushed to the rows; during reset or selection loading the
                // values came from a row already. Otherwise the first selected row's values would
                // be copied onto every other selected row.
                if (!m_isResetTriggered && !m_isSelectionChanged)
                {
                    UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle.StartCycle);
                    // Keeps end at or above start. The field is written directly so the end setter
                    // does not run and push its value to the rows again. Example: start 3, end 15,
                    // user sets start 20 → rows get start 20, and the dialog's end becomes 20.
                    m_baselineCorrectionEndCycle = System.Math.Max(m_baselineCorrectionEndCycle, m_baselineCorrectionStartCycle);
                    RaisePropertyChanged(() => BaselineCorrectionEndCycle);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether BaselineCorrectionEndCycle
        /// </summary>
        public int BaselineCorrectionEndCycle
        {
            get { return m_baselineCorrectionEndCycle; }
            set
            {
                if (value == m_baselineCorrectionEndCycle)
                {
                    return;
                }

                m_baselineCorrectionEndCycle = value;
                RaisePropertyChanged(() => BaselineCorrectionEndCycle);

                if (!m_isResetTriggered && !m_isSelectionChanged)
                {
                    UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle.EndCycle);
                    // Mirror of the start setter: with start 3 and end 15, setting end to 2 makes
                    // the dialog's start 2.
                    m_baselineCorrectionStartCycle = System.Math.Min(m_baselineCorrectionStartCycle, m_baselineCorrectionEndCycle);
                    RaisePropertyChanged(() => BaselineCorrectionStartCycle);
                }
            }
        }

        public int BaselineCorrectionMaxValue
        {
            get { return m_baselineCorrectionMaxValue; }
            set
            {
                if (value == m_baselineCorrectionMaxValue)
                {
                    return;
                }
                m_baselineCorrectionMaxValue = value;
                RaisePropertyChanged(() => BaselineCorrectionMaxValue);
            }
        }

        /// <summary>
        /// True only while at least one grid row is selected, as set by OnSelectionChanged.
        /// </summary>
        public bool IsCycleNumericUpDownEnabled
        {
            get { return m_isCycleNumericUpDownEnabled; }
            set
            {

                if (value == m_isCycleNumericUpDownEnabled)
                {
                    return;
                }

                m_isCycleNumericUpDownEnabled = value;

                RaisePropertyChanged(() => IsCycleNumericUpDownEnabled);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsApplyButtonEnabled
        /// </summary>
        public bool IsApplyButtonEnabled
        {
            get { return m_isApplyButtonEnabled; }
            set
            {
                if (m_isApplyButtonEnabled == value)
                {
                    return;
                }

                m_isApplyButtonEnabled = value;
                RaisePropertyChanged(() => IsApplyButtonEnabled);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The Initialize
        /// </summary>
        private void Initialize()
        {
            // Written to the field, so no PropertyChanged is raised for IsApplyButtonEnabled here.
            m_isApplyButtonEnabled = false;
            m_analysisCriteriaScreenHelper = new AnalysisCriteriaScreenHelper(MultiPlateRunScreenSetModel, PlateIndex);
            CycleDataSource = m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter;
            // Each row of the new helper is watched, so a WellIdentifier change on any row can
            // enable Apply.
            foreach (var baselineCorrectionDataPresenter in m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter)
            {
                baselineCorrectionDataPresenter.PropertyChanged += baselineCorrectionDataPresenter_PropertyChanged;
            }
            // Defaults of 3 and 15. These go through the guarded setters, so if they differ from
            // the current values they also mark the helper's AnalysisCriteria as changed. Tracing
            // from 0/0: start 3 makes end max(0,3)=3, then end 15 leaves start at min(3,15)=3.
            BaselineCorrectionStartCycle = 3;
            BaselineCorrectionEndCycle = 15;
            // Set after the defaults, so the defaults are not limited by the cycle count.
            BaselineCorrectionMaxValue = m_analysisCriteriaScreenHelper.Cycles;
            FilterData();
        }

        /// <summary>
        /// The baselineCorrectionDataPresenter_PropertyChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyChangedEventArgs"/></param>
        private void baselineCorrectionDataPresenter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a property named "WellIdentifier" turns Apply on; ApplyAnalysisSettings is what
            // turns it off again.
            if (IsApplyButtonEnabled == false && e.PropertyName == "WellIdentifier")
            {
                IsApplyButtonEnabled = true;
            }
        }

        /// <summary>
        /// The FilterData
        /// </summary>
        private void FilterData()
        {
            {
                ObservableCollection<BaselineCorrectionDataPresenter> viewRecords =
                    m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter;

                // The default view belongs to the same collection instance that is bound as
                // CycleDataSource, so the grid shows only the rows that the helper's FilterData
                // accepts for each item.
                ICollectionView view = CollectionViewSource.GetDefaultView(viewRecords);
                view.Filter = delegate(object n)
                    {
                        return m_analysisCriteriaScreenHelper.FilterData(n);
                    };
            }

        }

        /// <summary>
        /// The UpdateBaselineCorrectionCycleDataSource
        /// </summary>
        /// <param name="cycle">The cycle<see cref="BaselineCorrectionCycle"/></param>
        private void UpdateBaselineCorrectionCycleDataSource(BaselineCorrectionCycle cycle)
        {
            // Does nothing before Initialize has created the helper, or if the selected list was
            // set to null.
            if (m_analysisCriteriaScreenHelper != null && CycleDataGridSelectedItems != null)
            {
                // Keep this property to true to be able to save the settings
                m_analysisCriteriaScreenHelper.AnalysisCriteria.IsBaselineCorrectionDataChanged = true;

                // Each selected row gets the edited bound, and its other bound is adjusted per
                // row. Example: a row with start 5 and end 10, when end is set to 4, becomes end 4
                // and start min(5,4)=4, while a row with start 2 keeps start 2.
                foreach (BaselineCorrectionDataPresenter item in CycleDataGridSelectedItems)
                {
                    if (cycle == BaselineCorrectionCycle.StartCycle)
                    {
                        item.StartCycle = BaselineCorrectionStartCycle;
                        item.EndCycle = System.Math.Max(item.EndCycle, item.StartCycle);
                    }
                    else
                    {
                        item.EndCycle = BaselineCorrectionEndCycle;
                        item.StartCycle = System.Math.Min(item.StartCycle, item.EndCycle);
                    }
                }
            }
        }

        /// <summary>
        /// The ResetSelectedBaselineCorrectionCycleData
        /// </summary>
        private void ResetSelectedBaselineCorrectionCycleData()
        {
            // Does nothing before Initialize has run. Otherwise the criteria are marked changed
            // even if no rows are selected.
            if (m_analysisCriteriaScreenHelper != null)
            {
                // Keep this property to true to be able to save the settings
                m_analysisCriteriaScreenHelper.AnalysisCriteria.IsBaselineCorrectionDataChanged = true;

                foreach (BaselineCorrectionDataPresenter item in CycleDataGridSelectedItems)
                {
                    // Each selected row goes back to its own adaptive start and end, which may
                    // differ from row to row.
                    item.StartCycle = item.AdaptiveStartCycle;
                    item.EndCycle = item.AdaptiveEndCycle;
                }

                // The spinners show the first selected row. The reset flag stops the setters from
                // copying that row's values onto the others and from forcing start and end against
                // each other.
                if (CycleDataGridSelectedItems.Count > 0)
                {
                    m_isResetTriggered = true;
                    BaselineCorrectionStartCycle = CycleDataGridSelectedItems[0].StartCycle;
                    BaselineCorrectionEndCycle = CycleDataGridSelectedItems[0].EndCycle;
                    m_isResetTriggered = false;
                }
            }
        }

        /// <summary>
        /// The ApplyAnalysisSettings
        /// </summary>
        public void ApplyAnalysisSettings()
        {
            // Requires the helper, so MultiPlateRunScreenSetModel must have been assigned first.
            // Apply is disabled afterwards until another WellIdentifier change.
            m_analysisCriteriaScreenHelper.UpdateData();
            IsApplyButtonEnabled = false;
        }

        /// <summary>
        /// The OnSelectionChanged
        /// </summary>
        /// <param name="selectedItems">The selectedItems<see cref="object"/></param>
        private void OnSelectionChanged(object selectedItems)
        {
            // The existing list is cleared and refilled rather than replaced, so the
            // CycleDataGridSelectedItems setter and its notification are not used.
            m_cycleDataGridSelectedItems.Clear();
            IList items = selectedItems as IList;
            // Every element of the grid's selection is cast to BaselineCorrectionDataPresenter.
            foreach (BaselineCorrectionDataPresenter item in items)
            {
                m_cycleDataGridSelectedItems.Add(item);
            }

            // With one or more rows selected, the spinners are enabled and load the first row's
            // cycles. The selection flag keeps them from being written back to the other selected
            // rows.
            if (m_cycleDataGridSelectedItems.Count > 0)
            {
                IsCycleNumericUpDownEnabled = true;
                m_isSelectionChanged = true;
                BaselineCorrectionStartCycle = m_cycleDataGridSelectedItems[0].StartCycle;
                BaselineCorrectionEndCycle = m_cycleDataGridSelectedItems[0].EndCycle;
                m_isSelectionChanged = false;
            }
            else
            {
                // An empty selection disables the spinners but leaves their last values.
                IsCycleNumericUpDownEnabled = false;
            }
        }

        /// <summary>
        /// The CleanUp
        /// </summary>
        public void CleanUp()
        {
            // Detaches from the current helper's rows before cleaning up the helper itself;
            // nothing is detached if Initialize never ran.
            if (m_analysisCriteriaScreenHelper != null)
            {
                foreach (var baselineCorrectionDataPresenter in m_analysisCriteriaScreenHelper.BaselineCorrectionDataPresenter)
                {
                    baselineCorrectionDataPresenter.PropertyChanged -= baselineCorrectionDataPresenter_PropertyChanged;
                }
                m_analysisCriteriaScreenHelper.CleanUp();
            }
            // Goes through the setter, so a change notification lets the bound grid drop the
            // collection.
            CycleDataSource = null;
        }

        #endregion
    }
}
