using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// View model of the remove database dialog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RemoveDatabaseViewModel : NotificationObject
    {
        private readonly IAccessControlService m_accessControlService;
        private List<DatabaseInfo> m_attachedDatabases;
        private DatabaseType m_databaseType;
        private DatabaseInfo m_selectedDatabase;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveDatabaseViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public RemoveDatabaseViewModel(IAccessControlService accessControlService)
        {
            m_accessControlService = accessControlService;
            FetchAttachedDatabasesCommand = new DelegateCommand(FetchAttachedDatabases);
            RemoveDatabaseCommand = new DelegateCommand(RemoveDatabase, () => SelectedDatabase != null);
            CloseDialogCommand = new DelegateCommand(() => CloseDialogAction());
        }

        /// <summary>
        /// Gets the command that reads the databases attached in the configuration.
        /// </summary>
        public DelegateCommand FetchAttachedDatabasesCommand { get; private set; }

        /// <summary>
        /// Gets the command that removes the chosen database from the configuration.
        /// </summary>
        public DelegateCommand RemoveDatabaseCommand { get; private set; }

        /// <summary>
        /// Gets the command that closes the dialog.
        /// </summary>
        public DelegateCommand CloseDialogCommand { get; private set; }

        /// <summary>
        /// Gets or sets the action, set by the view, that closes the dialog.
        /// </summary>
        public Action CloseDialogAction { get; set; }

        /// <summary>
        /// Set by the view; shows a message and returns the button pressed.
        /// </summary>
        public Func<string, string, MessageBoxCustomButton, MessageBoxCustomIcon, MessageBoxCustomResult> ShowMessageAction;

        /// <summary>
        /// Gets the primary or the archive databases of all configured hosts, as the database type says.
        /// </summary>
        public List<DatabaseInfo> AttachedDatabases
        {
            get { return m_attachedDatabases; }
            private set
            {
                m_attachedDatabases = value;
                RaisePropertyChanged(() => AttachedDatabases);
            }
        }

        /// <summary>
        /// Gets or sets the type of the databases listed.
        /// </summary>
        public DatabaseType DatabaseType
        {
            get { return m_databaseType; }
            set
            {
                m_databaseType = value;
                RaisePropertyChanged(() => DatabaseType);
                FetchAttachedDatabases();
            }
        }

        /// <summary>
        /// Gets or sets the database to remove.
        /// </summary>
        public DatabaseInfo SelectedDatabase
        {
            get { return m_selectedDatabase; }
            set
            {
                m_selectedDatabase = value;
                RaisePropertyChanged(() => SelectedDatabase);
                RemoveDatabaseCommand.RaiseCanExecuteChanged();
            }
        }

        private void FetchAttachedDatabases()
        {
            AttachedDatabases = m_accessControlService.DatabaseHosts.SelectMany(host => host.DatabaseList)
                .Where(database => database.IsArchive == (DatabaseType == DatabaseType.Archive)).ToList();
        }

        /// <summary>
        /// Takes the chosen database off its host, and the host once it has no database left, then saves the
        /// host configuration and closes the dialog.
        /// </summary>
        private void RemoveDatabase()
        {
            DatabaseHost host = m_accessControlService.DatabaseHosts.First(n => n.DatabaseList.Contains(SelectedDatabase));
            host.DatabaseList.Remove(SelectedDatabase);
            if (host.DatabaseList.Count == 0)
            {
                m_accessControlService.DatabaseHosts.Remove(host);
            }

            if (!m_accessControlService.SaveDatabaseHostConfiguration())
            {
                string errorMsg = string.Format(LocalizationManager.GetLocalizedString("FailedToUpdateConfig"), LocalizationManager.GetLocalizedString("DatabaseHost"));
                ShowMessageAction(errorMsg, LocalizationManager.Title, MessageBoxCustomButton.OK, MessageBoxCustomIcon.Error);
            }

            CloseDialogAction();
        }
    }
}
