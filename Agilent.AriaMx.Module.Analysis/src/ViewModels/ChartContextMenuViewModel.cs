using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.Analysis.ViewModels
{
    /// <summary>
    /// Chart context menu view model class
    /// </summary>
    public class ChartContextMenuViewModel : NotificationObject, IMultipleExperiments
    {
        /// <summary>
        /// Both services are resolved once at construction, and the threshold reset sends nothing
        /// if either one is null.
        /// </summary>
        private IEventAggregator m_eventAggregator;
        private IExperimentService m_experimentService;
        private bool m_showMEAOptions;
        private string m_alleleALabel;
        private string m_alleleBLabel;
        private string m_heteroLabel;
        private bool m_showHRMManualCall;
        private bool m_isEnableHorizontalExport;

        /// <summary>
        /// Initializes a new instance of the ChartContextMenuViewModel class.
        /// </summary>
        public ChartContextMenuViewModel()
        {
            this.m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            this.m_experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
            InitializeCommands();
        }

        /// <summary>
        /// Returns true when the user confirms resetting the thresholds of all experiments.
        /// </summary>
        public Func<bool> ShowResetThresholdConfirmationFunc { get; set; }
        public List<TracesData> MultiExperimentsTracesData { get; set; }
        public bool ApplySameColorAcrossExperiment { get; set; }

        /// <summary>
        /// Gets the edit Color By experiment command.
        /// </summary>
        public ICommand EditColorByExperimentCommand { get; private set; }

        /// <summary>
        /// Gets the reset current experiment threshold command.
        /// </summary>
        public ICommand ResetCurrentExperimentThresholdFluorescenceCommand { get; private set; }

        /// <summary>
        /// Gets the reset all experiments threshold command.
        /// </summary>
        public ICommand ResetAllExperimentsThresholdFluorescenceCommand { get; private set; }

        /// <summary>
        /// Gets or sets the analysis mode.
        /// </summary>
        public AnalysisMode AnalysisMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to show the MEA options or not.
        /// </summary>
        public bool ShowMEAOptions
        {
            get
            {
                return this.m_showMEAOptions;
            }

            set
            {
                if (this.m_showMEAOptions == value)
                {
                    return;
                }

                this.m_showMEAOptions = value;
                this.RaisePropertyChanged(() => this.ShowMEAOptions);
            }
        }

        /// <summary>
        /// Gets or sets the action to show graph properties dialog.
        /// </summary>
        public Action ShowGraphPropertiesDialog { get; set; }

        /// <summary>
        /// Gets or sets the allele A label.
        /// </summary>
        public string AlleleALabel
        {
            get
            {
                return this.m_alleleALabel;
            }

            set
            {
                if (this.m_alleleALabel == value)
                {
                    return;
                }

                this.m_alleleALabel = value;
                this.RaisePropertyChanged(() => this.AlleleALabel);
            }
        }

        /// <summary>
        /// Gets or sets the allele B label.
        /// </summary>
        public string AlleleBLabel
        {
            get
            {
                return this.m_alleleBLabel;
            }

            set
            {
                if (this.m_alleleBLabel == value)
                {
                    return;
                }

                this.m_alleleBLabel = value;
                this.RaisePropertyChanged(() => this.AlleleBLabel);
            }
        }

        /// <summary>
        /// Gets or sets the heterozygote label.
        /// </summary>
        public string HeteroLabel
        {
            get
            {
                return this.m_heteroLabel;
            }

            set
            {
                if (this.m_heteroLabel == value)
                {
                    return;
                }

                this.m_heteroLabel = value;
                this.RaisePropertyChanged(() => this.HeteroLabel);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the manual call labels or not.
        /// </summary>
        public bool ShowHRMManualCall
        {
            get
            {
                return this.m_showHRMManualCall;
            }

            set
            {
                if (this.m_showHRMManualCall == value)
                {
                    return;
                }

                this.m_showHRMManualCall = value;
                this.RaisePropertyChanged(() => this.ShowHRMManualCall);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the horizontal export is enabled, moved into the class, since this info is passed to 
        /// AlleleDiscrimination viewmodel class
        /// </summary>
        public bool IsEnableHorizontalExport
        {
            get
            {
                return this.m_isEnableHorizontalExport;
            }

            set
            {
                if (this.m_isEnableHorizontalExport == value)
                {
                    return;
                }

                this.m_isEnableHorizontalExport = value;
                this.RaisePropertyChanged(() => this.IsEnableHorizontalExport);
            }
        }

        /// <summary>
        /// Gets or sets the select allele command.
        /// </summary>
        public ICommand SelectAlleleCommand { get; set; }

        private void InitializeCommands()
        {
            this.EditColorByExperimentCommand = new RelayCommand(n =>
            {
                if (this.ShowGraphPropertiesDialog != null)
                {
                    this.ShowGraphPropertiesDialog();
                }
            });

            this.ResetCurrentExperimentThresholdFluorescenceCommand = new RelayCommand(n =>
            {
                this.ResetThresholdControlSettings(ResetMode.Selected);
            });

            this.ResetAllExperimentsThresholdFluorescenceCommand = new RelayCommand(n =>
            {
                // When no confirmation callback is set, the reset still runs for all experiments
                // and only a log entry is written.
                if(this.ShowResetThresholdConfirmationFunc != null)
                {
                    if (this.ShowResetThresholdConfirmationFunc())
                    {
                        this.ResetThresholdControlSettings(ResetMode.All);
                    }
                }
                else
                {
                    Logger.LogToTemp("ChartContextMenuViewModel.cs - ResetAllExperimentsThresholdFluorescenceCommand: ShowResetThresholdConfirmationFunc cannot be null");
                    this.ResetThresholdControlSettings(ResetMode.All);
                }
            });

            this.SelectAlleleCommand = new RelayCommand(n => this.SetAlleleCommand(n.ToString()));
        }

        private void ResetThresholdControlSettings(ResetMode mode)
        {
            if (this.m_eventAggregator != null && this.m_experimentService != null)
            {
                // The event carries the selected experiment key together with the mode, so
                // subscribers can tell a reset of only the selected experiment from a reset of all
                // of them.
                this.m_eventAggregator.GetEvent<ResetThresholdControlSettingsEvent>().Publish(new KeyValuePair<string, ResetMode>(this.m_experimentService.SelectedExperimentKey, mode));
            }
        }

        /// <summary>
        /// Changes the manual call labels if the user changes allele A and allele B labels.
        /// </summary>
        public void InitializeHRMManualCallLabels()
        {
            // The feature flag is checked first, and manual call labels stay hidden when HRM is
            // disabled.
            this.ShowHRMManualCall = ApplicationConfigurations.EnableHRMFeature;
            if (!this.ShowHRMManualCall)
            {
                return;
            }

            IExperimentsContainer containerService = ServiceLocator.Current.GetInstance<IExperimentsContainer>();
            // Only the first plate of the selected experiment decides whether the labels are
            // shown.
            var singlePlateRunScreenSetModel = (containerService.GetExperiment(this.m_experimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel)[0];

            if (singlePlateRunScreenSetModel != null)
            {
                // Labels are shown only for high resolution melt protocols.
                if (singlePlateRunScreenSetModel.CurrentProtocolType != ProtocolType.HRM)
                {
                    this.ShowHRMManualCall = false;
                    return;
                }

                this.ShowHRMManualCall = true;
                var analysisCriteria = singlePlateRunScreenSetModel.AnalysisScreenModel.AnalysisCriteria;

                var hrmManualCallData = analysisCriteria.HRMManualCallData;
                // Without saved manual call data, the visibility is still set but the earlier
                // labels are kept.
                if (hrmManualCallData == null) return;

                this.AlleleALabel = hrmManualCallData.AlleleALabel;
                this.AlleleBLabel = hrmManualCallData.AlleleBLabel;
                this.HeteroLabel = hrmManualCallData.HeteroLabel;
            }
        }

        /// <summary>
        /// Calls the checked wells of the selected experiment's result table with the allele
        /// group given.
        /// </summary>
        private void SetAlleleCommand(string commandParameter)
        {
            if (this.m_eventAggregator != null && this.m_experimentService != null)
            {
                this.m_eventAggregator.GetEvent<UpdateHRMManualCallEvent>().Publish(new KeyValuePair<string, HRMManualCallingData>(
                    this.m_experimentService.SelectedExperimentKey, new HRMManualCallingData { IsApplyToAllCheckedItems = true, AlleleGroup = commandParameter }));
            }
        }
    }
}
