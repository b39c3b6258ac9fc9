using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// View model of the remove database dialog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RemoveDatabaseViewModel : NotificationObject
    {
        private readonly DatabaseHostConfiguration m_databaseHostConfig;
        private List<DatabaseInfo> m_attachedDatabases;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveDatabaseViewModel"/> class.
        /// </summary>
        [ImportingConstructor]
        public RemoveDatabaseViewModel(DatabaseHostConfiguration databaseHostConfig)
        {
            m_databaseHostConfig = databaseHostConfig;
            FetchAttachedDatabasesCommand = new DelegateCommand(FetchAttachedDatabases);
        }

        /// <summary>
        /// Gets the command that reads the databases attached in the configuration.
        /// </summary>
        public DelegateCommand FetchAttachedDatabasesCommand { get; private set; }

        /// <summary>
        /// Gets the databases of all configured hosts.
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

        private void FetchAttachedDatabases()
        {
            AttachedDatabases = m_databaseHostConfig.DatabaseHosts.SelectMany(host => host.DatabaseList).ToList();
        }
    }
}
