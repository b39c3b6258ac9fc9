using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for RemoveDatabaseDialog.xaml
    /// </summary>
    [Export(typeof(IRemoveDatabaseDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class RemoveDatabaseDialog : Window, IRemoveDatabaseDialog
    {
        #region Constructor
        public RemoveDatabaseDialog()
        {
            InitializeComponent();
            // Unlike the add dialog, this is a synchronous Invoke, so Loaded waits until the
            // attached databases are fetched.
            Loaded += (s, e) => Dispatcher.Invoke((Action)(() => { ViewModel.FetchAttachedDatabasesCommand.Execute(); }), DispatcherPriority.Background, null);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the imported view model, kept as DataContext.
        /// </summary>
        [Import(typeof(RemoveDatabaseViewModel))]
        public RemoveDatabaseViewModel ViewModel
        {
            get
            {
                return (RemoveDatabaseViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
        #endregion
    }
}
