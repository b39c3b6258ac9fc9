/*
 * Backs a cover-page properties dialog: it holds the cover-page settings being edited and a
 * separate default settings object, and exposes OK, Cancel and restore-default commands. The
 * commands are built in InitializeCommands. OK and Cancel only report a true or false result
 * through the SetDialogResult callback supplied by the host, while restore-default copies the
 * defaults into the edited settings. Each property setter skips change notification when the same
 * reference is assigned again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Module.Reports.Models;

namespace Agilent.AriaMx.Module.Reports.ViewModels
{
    /// <summary>
    /// Exported to MEF as non-shared, so each import gets its own instance with its own settings
    /// and commands.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CoverPagePropertiesViewModel: ResultPageViewModelBase
    {
        private CoverPageSettings m_coverPageSettings;
        private CoverPageSettings m_defaultSettings;
        
        private ICommand m_OkCommand;
        private ICommand m_cancelCommand;
        private ICommand m_restoreDefaultCommand;
        [ImportingConstructor]
        public CoverPagePropertiesViewModel(IEventAggregator eventAggregator,
                                IExperimentService service,
                                IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
        }

        /// <summary>
        /// Source for restore-default; while it is null the RestoreDefaultCommand reports that it
        /// cannot execute.
        /// </summary>
        public CoverPageSettings DefaultSettings
        {
            get { return m_defaultSettings; }
            set
            {
                if (m_defaultSettings == value)
                    return;

                m_defaultSettings = value;

                RaisePropertyChanged(() => DefaultSettings);
            }
        }



        /// <summary>
        /// Settings object the dialog edits; restore-default overwrites its contents through CopyTo
        /// rather than replacing the reference, so no change notification is raised for this
        /// property then.
        /// </summary>
        public CoverPageSettings CoverPageSettings
        {
            get { return m_coverPageSettings; }
            set
            {
                if (m_coverPageSettings == value)
                    return;

                m_coverPageSettings = value;
                RaisePropertyChanged(() => CoverPageSettings);
            }
        }

        /// <summary>
        /// Callback set by whoever shows the dialog; when it is null, OK and Cancel do nothing.
        /// </summary>
        public Action<Boolean> SetDialogResult
        {
            get;
            set;
        }

        public ICommand OkCommand
        {
            get { return m_OkCommand; }
            set
            {
                if (m_OkCommand == value)
                    return;

                m_OkCommand = value;

                RaisePropertyChanged(() => OkCommand);
            }
        }

        public ICommand CancelCommand
        {
            get { return m_cancelCommand; }
            set
            {
                if (m_cancelCommand == value)
                    return;

                m_cancelCommand = value;

                RaisePropertyChanged(() => CancelCommand);
            }
        }

        public ICommand RestoreDefaultCommand
        {
            get { return m_restoreDefaultCommand; }
            set
            {
                if (m_restoreDefaultCommand == value)
                    return;

                m_restoreDefaultCommand = value;

                RaisePropertyChanged(() => RestoreDefaultCommand);
            }
        }

        /// <summary>
        /// Read from the compliance-mode configuration on each access; no change notification is
        /// raised for it.
        /// </summary>
        public bool IsDatabaseHostVisible
        {
            get
            {
                return ApplicationConfigurations.InComplianceMode;
            }
        }

        protected override void Cleanup(bool cleaning)
        {
            base.Cleanup(cleaning);
        }

        protected override void InitializeCommands()
        {
            base.InitializeCommands();
            // OK passes true and Cancel passes false to the callback; both can always execute.
            OkCommand = new RelayCommand((object param)=>
            {
                if (SetDialogResult != null)
                    SetDialogResult(true);
            },
            (object param)=>
            {
                return true;
            });

            CancelCommand = new RelayCommand((object param) =>
            {
                if (SetDialogResult != null)
                    SetDialogResult(false);
            },
            (object param) =>
            {
                return true;
            });

            RestoreDefaultCommand = new RelayCommand((object param) =>
            {
                RestoreDefault();
             },
             (object param) =>
             {
                 // Gating on DefaultSettings keeps RestoreDefault from being run while there is no
                 // default object to copy from.
                 return DefaultSettings != null;
             });
        }

        private void RestoreDefault()
        {
            DefaultSettings.CopyTo(CoverPageSettings);
        }

      
    }
}
