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
        /// The getter reads DataContext instead of the import, so DataContext must hold a
        /// RemoveDatabaseViewModel before this is read.
        /// </summary>
        [Import(typeof(RemoveDatabaseViewModel))]
        public RemoveDatabaseViewModel ViewModel
        {
            get
            {
                // Bugfix #34899040 - Despite the [Import], DataContext is not automatically getting set :(
                return (RemoveDatabaseViewModel)DataContext;
            }
        }
        #endregion
    }
}
