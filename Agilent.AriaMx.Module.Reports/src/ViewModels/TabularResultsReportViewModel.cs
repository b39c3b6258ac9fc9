/*
 * Backs one page of a tabular results report. It holds the rows and columns to show, a set of
 * flags that turn title labels, target information and the footer page number on or off, and the
 * title texts those labels display. Each setter does nothing when the new value equals the stored
 * one, and raises a property change only on a real change, so a bound view redraws only what
 * changed. Cleanup empties and detaches the collections and the edit command before handing off to
 * the base class, which also receives the experiment services given to the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Input;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// NonShared makes the composition container build a new instance for every import, so each
    /// report page keeps its own flags, texts and rows instead of sharing one object.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class TabularResultsReportViewModel : ResultPageViewModelBase
    {
        #region private member variables (MVVM)
        private bool m_showTargetInformation;
        private bool m_isFirstPage;
        private bool m_showPageNumber;
        private bool m_showTitleDatabaseHost;
        private bool m_showTitleInstrumentName;
        private bool m_showTitleInstrumentType;
        private bool m_showTitleExperimentName;
        private bool m_isTitleLabelExperimentTypeVisible;
        private bool m_isTitleLabelRunTimeVisible;
        private string m_runStartDateTime;
        private string m_runEndDateTime;
        private string m_databaseHost;
        private string m_instrumentName;
        private string m_instrumentType;
        private string m_experimentName;
        private string m_experimentType;
        /// <summary>
        /// The collections start out empty rather than null, so a view can bind to them before any
        /// data arrives; only Cleanup sets them to null.
        /// </summary>
        private ObservableCollection<Analysis.TargetInfoRowItem> m_targetInformation =
                                                   new ObservableCollection<Analysis.TargetInfoRowItem>();
        private ObservableCollection<IResultDataRowItem> m_resultDataRowItems =
                                                   new ObservableCollection<IResultDataRowItem>();
        private List<ColumnHeaderDataItem> m_columnHeaderDataItems =
                                                   new List<ColumnHeaderDataItem>();
        private ObservableCollection<ColumnOption> m_columnOptions =
                                                   new ObservableCollection<ColumnOption>();
        #endregion private member variables

        #region constructor
        /// <summary>
        /// The container supplies the event aggregator, experiment service and experiments
        /// container when it creates the instance; this class only passes them on to its base.
        /// </summary>
        [ImportingConstructor]
        public TabularResultsReportViewModel(IEventAggregator eventAggregator,
                                      IExperimentService service,
                                      IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }
        #endregion constructor

        #region properties
        public ObservableCollection<Analysis.TargetInfoRowItem> TargetInformation
        {
            get
            {
                return m_targetInformation;
            }

            set
            {
                // Collections are compared by reference, so assigning the same instance again
                // raises nothing. Only a different collection object triggers a rebind, while
                // adding or removing items is reported by the ObservableCollection itself.
                if (m_targetInformation == value)
                {
                    return;
                }

                m_targetInformation = value;
                RaisePropertyChanged(() => TargetInformation);
            }
        }

        public ObservableCollection<IResultDataRowItem> ResultDataRowItems
        {
            get
            {
                return m_resultDataRowItems;
            }

            set
            {
                if (m_resultDataRowItems == value)
                {
                    return;
                }

                m_resultDataRowItems = value;
                // The name is given here as a literal string, so it must match the property name
                // exactly, and renaming the property would not update it.
                RaisePropertyChanged("ResultDataRowItems");
            }
        }

        /// <summary>
        /// An auto-property that raises no change notice, so a command assigned after the view has
        /// bound to it will not reach the binding.
        /// </summary>
        public ICommand EditCommand { get; set; }

        public ObservableCollection<ColumnOption> ColumnOptions
        {
            get
            {
                return m_columnOptions;
            }

            set
            {
                // The same reference check as the other collections: putting back the current
                // instance is ignored.
                if (value == m_columnOptions)
                {
                    return;
                }

                m_columnOptions = value;
                RaisePropertyChanged("ColumnOptions");
            }
        }

        /// <summary>
        /// Controls whether the target information block is shown; the rows themselves live in
        /// TargetInformation, which is filled independently of this flag.
        /// </summary>
        public bool ShowTargetInformation
        {
            get { return m_showTargetInformation; }
            set
            {
                if (m_showTargetInformation == value)
                {
                    return;
                }

                m_showTargetInformation = value;
                RaisePropertyChanged(() => ShowTargetInformation);
            }
        }

        /// <summary>
        /// true, if currently report page is first page of the report being printed
        /// </summary>
        public bool IsFirstPage
        {
            get { return m_isFirstPage; }
            set
            {
                if (m_isFirstPage == value)
                {
                    return;
                }

                m_isFirstPage = value;
                RaisePropertyChanged(() => IsFirstPage);
            }
        }

        /// <summary>
        /// The backing field is m_showPageNumber, so the property name and the field name differ.
        /// </summary>
        public bool IsFooterPageNumberVisible
        {
            get { return m_showPageNumber; }
            set
            {
                if (m_showPageNumber == value)
                {
                    return;
                }

                m_showPageNumber = value;
                RaisePropertyChanged(() => IsFooterPageNumberVisible);
            }
        }

        /// <summary>
        /// The title label flags that follow each control one label on their own; none of them
        /// changes the matching text property, which keeps its value while the label is hidden.
        /// </summary>
        public bool IsTitleLabelDatabaseHostVisible
        {
            get { return m_showTitleDatabaseHost; }
            set
            {
                if (m_showTitleDatabaseHost == value)
                {
                    return;
                }

                m_showTitleDatabaseHost = value;
                RaisePropertyChanged(() => IsTitleLabelDatabaseHostVisible);
            }
        }

        public bool IsTitleLabelInstrumentNameVisible
        {
            get { return m_showTitleInstrumentName; }
            set
            {
                if (m_showTitleInstrumentName == value)
                {
                    return;
                }
                m_showTitleInstrumentName = value;
                RaisePropertyChanged(() => IsTitleLabelInstrumentNameVisible);
            }
        }

        public bool IsTitleLabelInstrumentTypeVisible
        {
            get { return m_showTitleInstrumentType; }
            set
            {
                if (m_showTitleInstrumentType == value)
                {
                    return;
                }

                m_showTitleInstrumentType = value;
                RaisePropertyChanged(() => IsTitleLabelInstrumentTypeVisible);
            }
        }

        public bool IsTitleLabelExperimentNameVisible
        {
            get { return m_showTitleExperimentName; }
            set
            {
                if (m_showTitleExperimentName == value)
                {
                    return;
                }

                m_showTitleExperimentName = value;
                RaisePropertyChanged(() => IsTitleLabelExperimentNameVisible);
            }
        }

        public bool IsTitleLabelExperimentTypeVisible
        {
            get { return m_isTitleLabelExperimentTypeVisible; }
            set
            {
                if (m_isTitleLabelExperimentTypeVisible == value)
                {
                    return;
                }

                m_isTitleLabelExperimentTypeVisible = value;
                RaisePropertyChanged(() => IsTitleLabelExperimentTypeVisible);
            }
        }

        public bool IsTitleLabelRunTimeVisible
        {
            get { return m_isTitleLabelRunTimeVisible; }
            set
            {
                if (m_isTitleLabelRunTimeVisible == value)
                {
                    return;
                }

                m_isTitleLabelRunTimeVisible = value;
                RaisePropertyChanged(() => IsTitleLabelRunTimeVisible);
            }
        }

        /// <summary>
        /// Run times are held as ready-made strings and shown exactly as they are given, with no
        /// date parsing or formatting here.
        /// </summary>
        public string RunStartDateTime
        {
            get { return m_runStartDateTime; }

            set
            {
                // String equality in C# compares contents, so assigning equal text, or null over
                // null, raises no notification.
                if (m_runStartDateTime == value)
                {
                    return;
                }

                m_runStartDateTime = value;
                RaisePropertyChanged(() => RunStartDateTime);
            }
        }

        public string RunEndDateTime
        {
            get { return m_runEndDateTime; }

            set
            {
                if (m_runEndDateTime == value)
                {
                    return;
                }

                m_runEndDateTime = value;
                RaisePropertyChanged(() => RunEndDateTime);
            }
        }

        /// <summary>
        /// The title texts from here down all follow the same pattern: store the value, then notify
        /// only when the content differs.
        /// </summary>
        public string DatabaseHost
        {
            get { return m_databaseHost; }

            set
            {
                if (m_databaseHost == value)
                {
                    return;
                }

                m_databaseHost = value;
                RaisePropertyChanged(() => DatabaseHost);
            }
        }

        public string InstrumentName
        {
            get { return m_instrumentName; }

            set
            {
                if (m_instrumentName == value)
                {
                    return;
                }

                m_instrumentName = value;
                RaisePropertyChanged(() => InstrumentName);
            }
        }

        public string InstrumentType
        {
            get { return m_instrumentType; }

            set
            {
                if (m_instrumentType == value)
                {
                    return;
                }

                m_instrumentType = value;
                RaisePropertyChanged(() => InstrumentType);
            }
        }

        public string ExperimentName
        {
            get { return m_experimentName; }

            set
            {
                if (m_experimentName == value)
                {
                    return;
                }

                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }

        public string ExperimentType
        {
            get { return m_experimentType; }

            set
            {
                if (m_experimentType == value)
                {
                    return;
                }

                m_experimentType = value;
                RaisePropertyChanged(() => ExperimentType);
            }
        }

        #endregion properties

        #region overrides
        /// <summary>
        /// Cleanup managed and/or unmanaged objects
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            // IsCleaned guards against releasing twice. For example, on a second call IsCleaned is
            // already true, so control goes straight to the base call.
            if (!IsCleaned)
            {
                // When isCleaning is false, the collections and the command are left untouched and
                // only the base cleanup runs.
                if (isCleaning)
                {
                    // Clear runs before the null assignment because calling Clear on a null
                    // reference would throw. Clearing also raises a reset on the collection, so
                    // bound views drop their rows before losing the reference.
                    ResultDataRowItems.Clear();
                    ResultDataRowItems = null;
                    // TargetInformation is detached without being cleared, so its items stay in
                    // that collection object for anything else that still holds it.
                    TargetInformation = null;
                    // As with the result rows, the options are cleared while the reference is
                    // still valid, then set to null.
                    ColumnOptions.Clear();
                    ColumnOptions = null;
                    EditCommand = null;
                }
            }

            // The base cleanup is called every time, whether or not this object was already
            // cleaned and whatever isCleaning is, so the base class can run its own cleanup logic.
            base.Cleanup(isCleaning);
        }
        #endregion
    }
} // namespace Agilent.AriaMx.Module.Reports.ViewModels 
