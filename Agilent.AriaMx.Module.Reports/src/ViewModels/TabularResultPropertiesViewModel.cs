/*
 * Backs the tabular result properties panel, which holds the column options, result rows, target
 * information and frozen column count. Every option in an assigned ColumnOptions collection is
 * observed, and a change to any option recomputes ShowGridView, which enables CloseCommand only
 * while at least one column is checked. CloseCommand publishes the current target information
 * flag, frozen count and column options under ExperimentKey through
 * TabularResultDisplayInformationChangedEvent. FreezeUnfreezeCommand switches between no frozen
 * columns and a count taken from SelectedColumnIndex. Cleanup detaches the option handlers.
 */
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.Events;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class TabularResultPropertiesViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Upper limit on SelectedColumnIndex for freezing, so at most 3 columns can be frozen.
        /// </summary>
        private const int MAX_FREEZING_COLUMN_COUNT = 3;

        #region Fields
        private ObservableCollection<ColumnOption> m_columnOptions = new ObservableCollection<ColumnOption>();
        private ObservableCollection<IResultDataRowItem> m_resultDataRowItems = new ObservableCollection<IResultDataRowItem>();
        private ObservableCollection<Analysis.TargetInfoRowItem> m_targetInformation = new ObservableCollection<Analysis.TargetInfoRowItem>();
        private bool m_isTargetInformationIncluded;
        private int m_frozenColumnCount;
        private int m_selectedColumnIndex;
        /// <summary>
        /// Starts true so CloseCommand is enabled before any option has raised a change.
        /// </summary>
        private bool m_showGridView = true;
        #endregion

        #region Constructors

        [ImportingConstructor]
        public TabularResultPropertiesViewModel(IEventAggregator eventAggregator,
                                                IExperimentService service,
                                                IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Assigning an empty collection attaches no handlers; handlers are attached only when
            // a filled collection is assigned later.
            ColumnOptions = new ObservableCollection<ColumnOption>();
        }
        #endregion

        #region Properties
        public bool ShowGridView
        {
            get
            {
                return m_showGridView;
            }
            set
            {
                if (m_showGridView == value) { return; }

                m_showGridView = value;
                RaisePropertyChanged(() => ShowGridView);
            }
        }

        public int FrozenColumnCount
        {
            get
            {
                return m_frozenColumnCount;
            }
            set
            {
                if (m_frozenColumnCount == value) { return; }

                m_frozenColumnCount = value;
                RaisePropertyChanged(() => FrozenColumnCount);
                // The menu text depends on FrozenColumnCount, so its binding has to be told as
                // well.
                RaisePropertyChanged(() => FreezeUnfreezeMenuText);
            }
        }

        public string FreezeUnfreezeMenuText
        {
            get
            {
                return FrozenColumnCount > 0
                    ? LocalizationManager.ResetColumnsToRepeatAtLeft
                    : LocalizationManager.ColumnsToRepeatAtLeft;
            }
        }

        public int SelectedColumnIndex
        {
            get
            {
                return m_selectedColumnIndex;
            }
            set
            {
                // Raises no notification; FreezeUnfreezeCommand's CanExecute reads the value
                // whenever it is evaluated.
                m_selectedColumnIndex = value;
            }
        }

        public ICommand FreezeUnfreezeCommand { get; private set; }

        public string ExperimentKey { get; set; }
        public ICommand SelectAllCommand { get; private set; }
        public ICommand DeselectAllCommand { get; private set; }
        public ICommand CloseCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }

        #endregion

        #region Methods

        protected override void InitializeCommands()
        {
            base.InitializeCommands();

            // Each IsChecked change goes through ColumnOption_PropertyChanged, so ColumnOptions is
            // re-raised once per option.
            SelectAllCommand = new RelayCommand(delegate(object param)
            {
                foreach (var columnOption in ColumnOptions)
                    columnOption.IsChecked = true;
            });

            DeselectAllCommand = new RelayCommand(delegate(object param)
            {
                foreach (var columnOption in ColumnOptions)
                    columnOption.IsChecked = false;
            });

            CloseCommand = new RelayCommand(
                delegate(object param) {

                    // The payload captures the current values when the command runs; ExperimentKey
                    // is published alongside it as the key.
                    var thermalProfileViewData = new TabularResultDisplayInformation
                    {
                        ShowTargetInformation = ShowTargetInformation,
                        FrozenColumnCount = FrozenColumnCount,
                        ColumnOptions = ColumnOptions
                    };

                m_eventAggregator.GetEvent<TabularResultDisplayInformationChangedEvent>()
                .Publish(new KeyValuePair<string, TabularResultDisplayInformation>(ExperimentKey, thermalProfileViewData));
                
                }, p => ShowGridView);

            ResetCommand = new RelayCommand(delegate(object param)
            {
                foreach (var option in ColumnOptions)
                {
                    // Restores each option's default visibility instead of checking or clearing
                    // them all.
                    option.IsChecked = option.ShowByDefault;
                }
            });

            FreezeUnfreezeCommand = new RelayCommand(delegate(object param)
                {
                    // When columns are frozen, the command only unfreezes them.
                    if (FrozenColumnCount > 0)
                    {
                        FrozenColumnCount = 0;
                        return;
                    }

                    // The count equals the selected index; selecting index 2 freezes 2 columns,
                    // and index 0 leaves the count at 0, so nothing changes.
                    FrozenColumnCount = SelectedColumnIndex;
                },
                (p => FrozenColumnCount > 0 || (SelectedColumnIndex <= MAX_FREEZING_COLUMN_COUNT && SelectedColumnIndex != -1)));
        }

        /// <summary>
        /// Adds no subscriptions of its own beyond the base class.
        /// </summary>
        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Detaches from the options currently held, the same set the ColumnOptions setter
            // attached to.
            foreach (var columnOption in m_columnOptions)
                columnOption.PropertyChanged -= ColumnOption_PropertyChanged;
        }

        protected override void Cleanup(bool isCleaning)
        {
            // The IsCleaned guard makes sure handlers are detached at most once, and only on an
            // explicit cleanup.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                }
            }
            base.Cleanup(isCleaning);
        }

        #endregion

        public ObservableCollection<ColumnOption> ColumnOptions
        {
            get
            {
                return m_columnOptions;
            }
            set
            {
                // Assigning the same instance again returns here, so handlers are never attached
                // twice.
                if (value == m_columnOptions) { return; }

                // Detaching from the old options stops their later changes from reaching this view
                // model.
                foreach (var columnOption in m_columnOptions)
                    columnOption.PropertyChanged -= ColumnOption_PropertyChanged;

                m_columnOptions = value;

                // Only items present at assignment are observed; items added to the collection
                // afterwards raise nothing here.
                foreach (var columnOption in m_columnOptions)
                    columnOption.PropertyChanged += ColumnOption_PropertyChanged;

                RaisePropertyChanged(() => ColumnOptions);
            }
        }

        private void ColumnOption_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only an IsChecked change re-raises ColumnOptions, but any property change reaches
            // the ShowGridView check below.
            if (e.PropertyName == "IsChecked")
            {
                RaisePropertyChanged(() => ColumnOptions);
            }

            // An empty collection gives false, which disables CloseCommand.
            ShowGridView = ColumnOptions.Any(columnOption => columnOption.IsChecked);
        }

        public ObservableCollection<IResultDataRowItem> ResultDataRowItems
        {
            get
            {
                return m_resultDataRowItems;
            }
            set
            {
                if (m_resultDataRowItems == value) { return; }
                m_resultDataRowItems = value;

                RaisePropertyChanged(() => ResultDataRowItems);
            }
        }

        public ObservableCollection<Analysis.TargetInfoRowItem> TargetInformation
        {
            get
            {
                return m_targetInformation;
            }
            set
            {
                if (m_targetInformation == value) 
                { 
                    return; 
                }
                
                m_targetInformation = value;

                RaisePropertyChanged(() => TargetInformation);
            }
        }

        public bool ShowTargetInformation
        {
            get
            {
                return m_isTargetInformationIncluded;
            }
            set
            {
                if(m_isTargetInformationIncluded == value) { return; }
                m_isTargetInformationIncluded = value;

               RaisePropertyChanged(() => ShowTargetInformation);
            }
        }

        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageBoxFunc { get; set; }
        public Action<bool> CloseAction {get; set;}
    }
}
