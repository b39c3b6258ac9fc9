/*
 * Holds a set of report pages together with the title, header and footer settings they show, and
 * keeps those settings in step across the pages. Most properties follow one pattern: the setter
 * stores the value, copies it onto each ReportPage currently in ReportPages, then raises
 * PropertyChanged, so a page added later picks up nothing until the property is assigned again.
 * ReportPages is the shared state all these setters depend on. It is created in the constructor
 * and cleared and set to null by Cleanup, so the broadcasting setters may only run between those
 * two points. Cleanup also cleans the view model behind each page before the list is dropped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows.Input;

using Microsoft.Practices.Prism.Events;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Events;

namespace Agilent.AriaMx.Module.Reports.MEA
{
    /// <summary>
    /// A new instance is created for each import. Each instance owns its own list of pages and the
    /// header and footer settings for them.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class MultiplePagesViewModelBase : ResultPageViewModelBase
    {
        #region -- Constructors --
        /// <summary>
        /// MEF calls this constructor with the event aggregator, experiment service and experiments
        /// container, which are handed unchanged to the base class; this class itself keeps only
        /// the page list.
        /// </summary>
        [ImportingConstructor]
        public MultiplePagesViewModelBase(IEventAggregator eventAggregator
                               , IExperimentService service
                               , IExperimentsContainer container)
             : base(eventAggregator, service, container)
        {
            // The list is created in the constructor so the property setters can loop over it
            // before any pages are added.
            ReportPages = new ObservableCollection<ReportPage>();
        }
        #endregion

        #region -- Properties --
        /// <summary>
        /// Empty here, so calling Refresh on this class does nothing; derived classes can override
        /// it to reload their content.
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bindings do not see later changes
        /// and the value is not passed to the pages.
        /// </summary>
        public bool AddedInUI { get; set; }

        public ICommand EditCommand
        {
            get { return m_editCommand; }
            set
            {
                // Reference comparison: assigning the same command instance again raises no
                // PropertyChanged.
                if (m_editCommand == value)
                {
                    return;
                }

                m_editCommand = value;
                this.RaisePropertyChanged(() => this.EditCommand);
            }
        }

        /// <summary>
        /// Replacing the whole collection raises no PropertyChanged and does not copy the current
        /// settings onto the new pages; only later assignments of the broadcasting properties reach
        /// them.
        /// </summary>
        public ObservableCollection<ReportPage> ReportPages { get; set; }
        /// <summary>
        /// Stored only; it is not copied to the pages, and changing it raises no notification.
        /// </summary>
        public PageType PageType { get; set; }
        /// <summary>
        /// Stored only; nothing in this class reads it or passes it to the pages.
        /// </summary>
        public ResultsModule ResultsModule { get; set; }
        private string m_itemName;
        public string ItemName
        {
            get { return m_itemName; }
            set
            {
                // String equality compares values, so setting ItemName to "A" twice raises one
                // notification, and the name is never forwarded to the pages.
                if (m_itemName == value)
                {
                    return;
                }

                m_itemName = value;
                this.RaisePropertyChanged(() => this.ItemName);
            }
        }
        /// <summary>
        /// Each broadcasting property keeps its own backing field, so the getter still returns the
        /// last assigned value after cleanup even though the pages are gone.
        /// </summary>
        private bool m_isEditButtonVisible;
        /// <summary>
        /// This setter and the ones below it have no equality check. Each assignment pushes the
        /// value to every current page and raises PropertyChanged, even when the value has not
        /// changed.
        /// </summary>
        public bool IsEditButtonVisible
        {
            get { return m_isEditButtonVisible; }
            set
            {
                m_isEditButtonVisible = value;

                // Only pages already in ReportPages receive the value. Pages added later keep
                // their own setting until the property is assigned again.
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    // Reads back through the getter, which returns the field just set, so every
                    // page receives exactly the assigned value.
                    reportPage.IsEditButtonVisible = this.IsEditButtonVisible;
                }

                this.RaisePropertyChanged(() => this.IsEditButtonVisible);
            }
        }

        private bool m_isFooterPageNumberVisible;
        /// <summary>
        /// Example: with three pages in ReportPages, assigning true makes three page assignments
        /// and one PropertyChanged; assigning true again repeats all four steps because there is no
        /// equality check.
        /// </summary>
        public bool IsFooterPageNumberVisible
        {
            get { return m_isFooterPageNumberVisible; }
            set
            {
                m_isFooterPageNumberVisible = value;

                // ReportPages must not gain or lose pages while this loop runs, because the
                // ObservableCollection enumerator throws InvalidOperationException if it does.
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsFooterPageNumberVisible = this.IsFooterPageNumberVisible;
                }

                this.RaisePropertyChanged(() => this.IsFooterPageNumberVisible);
            }
        }

        private bool m_isTitleExperimentTypeVisible;
        public bool IsTitleExperimentTypeVisible
        {
            get { return m_isTitleExperimentTypeVisible; }
            set
            {
                m_isTitleExperimentTypeVisible = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleExperimentTypeVisible = this.IsTitleExperimentTypeVisible;
                }

                this.RaisePropertyChanged(() => this.IsTitleExperimentTypeVisible);
            }
        }

        private bool m_isTitleLabelExperimentNameVisible;
        public bool IsTitleLabelExperimentNameVisible
        {
            get { return m_isTitleLabelExperimentNameVisible; }
            set
            {
                m_isTitleLabelExperimentNameVisible = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleLabelExperimentNameVisible = this.IsTitleLabelExperimentNameVisible;
                }

                RaisePropertyChanged(() => this.IsTitleLabelExperimentNameVisible);
            }
        }

        private string m_experimentType;
        /// <summary>
        /// A null value is stored and copied to the pages as null; no default text is substituted.
        /// </summary>
        public string ExperimentType
        {
            get { return m_experimentType; }
            set
            {
                m_experimentType = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.ExperimentType = this.ExperimentType;
                }

                RaisePropertyChanged(() => this.ExperimentType);
            }
        }

        private bool m_isTitleLabelRunTimeVisible;
        public bool IsTitleLabelRunTimeVisible
        {
            get { return m_isTitleLabelRunTimeVisible; }
            set
            {
                m_isTitleLabelRunTimeVisible = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleLabelRunTimeVisible = this.IsTitleLabelRunTimeVisible;
                }

                RaisePropertyChanged(() => this.IsTitleLabelRunTimeVisible);
            }
        }

        /// <summary>
        /// Visibility flags and the values they show are independent: setting DatabaseHost does not
        /// change this flag, and hiding the label does not clear the host text.
        /// </summary>
        private bool m_isTitleLabelDatabaseHostVisible;
        public bool IsTitleLabelDatabaseHostVisible
        {
            get { return m_isTitleLabelDatabaseHostVisible; }
            set
            {
                m_isTitleLabelDatabaseHostVisible = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleLabelDatabaseHostVisible = this.IsTitleLabelDatabaseHostVisible;
                }

                RaisePropertyChanged(() => this.IsTitleLabelDatabaseHostVisible);
            }
        }

        private bool m_isTitleLabelInstrumentNameVisible;
        public bool IsTitleLabelInstrumentNameVisible
        {
            get { return m_isTitleLabelInstrumentNameVisible; }
            set
            {
                m_isTitleLabelInstrumentNameVisible = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleLabelInstrumentNameVisible = this.IsTitleLabelInstrumentNameVisible;
                }

                RaisePropertyChanged(() => this.IsTitleLabelInstrumentNameVisible);
            }
        }

        private bool m_isTitleLabelInstrumentTypeVisible;
        public bool IsTitleLabelInstrumentTypeVisible
        {
            get { return m_isTitleLabelInstrumentTypeVisible; }
            set
            {
                m_isTitleLabelInstrumentTypeVisible = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsTitleLabelInstrumentTypeVisible = this.IsTitleLabelInstrumentTypeVisible;
                }

                RaisePropertyChanged(() => this.IsTitleLabelInstrumentTypeVisible);
            }
        }

        /// <summary>
        /// Pages read this flag when exporting. PlotsPageReportView.GetImageData adds the analysis
        /// settings text only when its own IsAnalysisSettingsVisible is true, so turning this off
        /// keeps that text out of the export for pages already in the list.
        /// </summary>
        private bool m_isAnalysisSettingsVisible;
        public bool IsAnalysisSettingsVisible
        {
            get { return m_isAnalysisSettingsVisible; }
            set
            {
                m_isAnalysisSettingsVisible = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.IsAnalysisSettingsVisible = this.IsAnalysisSettingsVisible;
                }

                RaisePropertyChanged(() => this.IsAnalysisSettingsVisible);
            }
        }

        private string m_titleExperimentHeader;
        /// <summary>
        /// Header setters pass the text through unchanged; an empty string or null reaches each
        /// page as given.
        /// </summary>
        public string TitleExperimentHeader
        {
            get { return m_titleExperimentHeader; }
            set
            {
                m_titleExperimentHeader = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.TitleExperimentHeader = this.TitleExperimentHeader;
                }

                RaisePropertyChanged(() => this.TitleExperimentHeader);
            }
        }

        private string m_titleDatabaseHostHeader;
        public string TitleDatabaseHostHeader
        {
            get { return m_titleDatabaseHostHeader; }
            set
            {
                m_titleDatabaseHostHeader = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.TitleDatabaseHostHeader = this.TitleDatabaseHostHeader;
                }

                RaisePropertyChanged(() => this.TitleDatabaseHostHeader);
            }
        }

        private string m_titleInstrumentNameHeader;
        public string TitleInstrumentNameHeader
        {
            get { return m_titleInstrumentNameHeader; }
            set
            {
                m_titleInstrumentNameHeader = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.TitleInstrumentNameHeader = this.TitleInstrumentNameHeader;
                }

                RaisePropertyChanged(() => this.TitleInstrumentNameHeader);
            }
        }
        private string m_titleInstrumentTypeHeader;
        public string TitleInstrumentTypeHeader
        {
            get { return m_titleInstrumentTypeHeader; }
            set
            {
                m_titleInstrumentTypeHeader = value;

                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.TitleInstrumentTypeHeader = this.TitleInstrumentTypeHeader;
                }

                RaisePropertyChanged(() => this.TitleInstrumentTypeHeader);
            }
        }
        private string m_experimentName;
        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                m_experimentName = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.ExperimentName = this.ExperimentName;
                }

                RaisePropertyChanged(() => this.ExperimentName);
            }
        }

        private string m_runStartDate;
        /// <summary>
        /// Kept as text: the value is not parsed or formatted here, so whatever string is assigned
        /// is what the pages receive.
        /// </summary>
        public string RunStartDate
        {
            get { return m_runStartDate; }
            set
            {
                m_runStartDate = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    // This value is mapped onto the page's RunDate property, whose name differs
                    // from RunStartDate.
                    reportPage.RunDate = this.RunStartDate;
                }

                RaisePropertyChanged(() => this.RunStartDate);
            }
        }

        private string m_databaseHost;
        public string DatabaseHost
        {
            get { return m_databaseHost; }
            set
            {
                m_databaseHost = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.DatabaseHost = this.DatabaseHost;
                }

                RaisePropertyChanged(() => this.DatabaseHost);
            }
        }

        private string m_instrumentName;
        public string InstrumentName
        {
            get { return m_instrumentName; }
            set
            {
                m_instrumentName = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.InstrumentName = this.InstrumentName;
                }

                RaisePropertyChanged(() => this.InstrumentName);
            }
        }

        private string m_instrumentType;
        public string InstrumentType
        {
            get { return m_instrumentType; }
            set
            {
                m_instrumentType = value;
                
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.InstrumentType = this.InstrumentType;
                }

                RaisePropertyChanged(() => this.InstrumentType);
            }
        }

        /// <summary>
        /// Like the others, this must be assigned after the pages are in ReportPages if they are to
        /// receive it.
        /// </summary>
        private string m_titleRunDateHeader;
        public string TitleRunDateHeader
        {
            get { return m_titleRunDateHeader; }
            set
            {
                m_titleRunDateHeader = value;
               
                foreach (ReportPage reportPage in this.ReportPages)
                {
                    reportPage.TitleRunDateHeader = this.TitleRunDateHeader;
                }

                RaisePropertyChanged(() => this.TitleRunDateHeader);
            }
        }

        /// <summary>
        /// Backing field for EditCommand; its position after the properties has no effect on
        /// initialization, since it starts as null either way.
        /// </summary>
        private ICommand m_editCommand;
        #endregion

        #region -- Methods --
        /// <summary>
        /// Managed cleanup runs only when isCleaning is true and IsCleaned is false. With
        /// isCleaning false, only the base cleanup runs and the pages and their view models are
        /// left as they are.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            // When IsCleaned is already true the whole managed block is skipped, so the page loop
            // does not run in that case.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    //isCleaning method: to clean up managed resource
                    UnsubscribeEventAggregatorEvents();

                    // Each page's view model is cleaned first, while ReportPages is still
                    // populated. Clearing the list and setting it to null must happen after this
                    // loop. After cleanup, setting any of the broadcasting properties would throw
                    // because ReportPages is null.
                    foreach (ReportPage reportPage in ReportPages)
                    {
                        // Pages whose DataContext is not a ResultPageViewModelBase are skipped.
                        // Their view models are not cleaned here.
                        ResultPageViewModelBase baseHeader = reportPage.DataContext as ResultPageViewModelBase;
                        // The as cast yields null both for a page with no DataContext and for one
                        // bound to another type, and this check covers both.
                        if (baseHeader != null)
                        {
                            // A PlotsPageReportViewModel derives from ResultPageViewModelBase, so
                            // plot pages bound to one are reached here.
                            baseHeader.Cleanup();
                        }
                    }

                    // Goes through the setter, so a PropertyChanged is raised if a command was
                    // set; if it was already null nothing is raised.
                    EditCommand = null;
                    // Clearing before dropping the reference lets anything bound to the collection
                    // see it emptied. The following null assignment raises no PropertyChanged
                    // because ReportPages is an auto-property.
                    ReportPages.Clear();
                    ReportPages = null;

                }
            }
            // Called on every path, including when IsCleaned is already true or isCleaning is
            // false.
            base.Cleanup(isCleaning);
        }
        #endregion
    }
}
