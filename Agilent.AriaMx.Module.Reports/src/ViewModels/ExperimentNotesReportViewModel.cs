/*
 * Holds the text shown on an experiment-notes or project-notes report page: run start and end
 * times, experiment name, title and notes. Each text property raises change notification only when
 * a different value is assigned. When no notes are set, ExperimentNotes returns a localized
 * placeholder chosen by PageType instead of an empty value. EditCommand is assigned from outside,
 * and Cleanup releases it.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows.Input;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// NonShared creation gives every import a separate instance, so each report page holds its own
    /// texts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class ExperimentNotesReportViewModel : ResultPageViewModelBase
    {
        #region Fields

        private string m_runStartDateTime;
        private string m_runEndDateTime;
        private string m_experimentName;
        private string m_experimentNotes;
        private string m_title;
        #endregion

        #region cnstr

        [ImportingConstructor]
        public ExperimentNotesReportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
             : base(eventAggregator, service, container)
        {
            
        }

        #endregion

        #region ICommand

        /// <summary>
        /// A plain settable property that the view binds to; Cleanup sets it to null so the
        /// instance no longer holds the command.
        /// </summary>
        public ICommand EditCommand { get; set; }

        #endregion

        #region Properties
        /// <summary>
        /// Read only by the ExperimentNotes getter to choose the placeholder. It raises no change
        /// notification, so a bound notes field shows a different placeholder only when it is read
        /// again.
        /// </summary>
        public PageType PageType { get; set; }

        public string ExperimentNotes
        {
            get
            {
                // Null or empty notes fall through to the placeholder. The ExperimentNotes page
                // type gives NoExperimentNotesMessage, and any other page type gives
                // NoProjectNotesMessage.
                if (!string.IsNullOrEmpty(m_experimentNotes))
                {
                    return m_experimentNotes;
                }
                return PageType == PageType.ExperimentNotes ? LocalizationManager.NoExperimentNotesMessage : LocalizationManager.NoProjectNotesMessage;
            }
            set
            {
                if (m_experimentNotes == value) return;
                m_experimentNotes = value;
                RaisePropertyChanged(() => ExperimentNotes);
            }
        }

        public string RunStartDateTime
        {
            get { return m_runStartDateTime; }
            set
            {
                if (m_runStartDateTime == value) return;
                m_runStartDateTime = value;
                RaisePropertyChanged(() => RunStartDateTime);
            }
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                if (m_title == value) return;
                m_title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public string RunEndDateTime
        {
            get { return m_runEndDateTime; }
            set
            {
                if (m_runEndDateTime == value) return;
                m_runEndDateTime = value;
                RaisePropertyChanged(() => RunEndDateTime);
            }
        }

        public string ExperimentName
        {
            get { return m_experimentName; }
            set
            {
                if (m_experimentName == value) return;
                m_experimentName = value;
                RaisePropertyChanged(() => ExperimentName);
            }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// On the disposing path, and only once, this unsubscribes events and drops EditCommand
        /// before the base cleanup runs.
        /// </summary>
        protected override void Cleanup(bool isCleaning)
        {
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();
                    EditCommand = null;
                }
            }
            base.Cleanup(isCleaning);
        }
        #endregion
    }
}
