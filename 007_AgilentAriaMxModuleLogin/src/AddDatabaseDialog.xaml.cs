using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Threading;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.CommonControls;
namespace Agilent.AriaMx.Module.Login
{
    /// <summary>
    /// Interaction logic for AddDatabaseDialog.xaml
    /// </summary>
    [Export(typeof(IAddDatabaseDialog))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class AddDatabaseDialog : Window, IAddDatabaseDialog
    {
        public AddDatabaseDialog()
        {
            InitializeComponent();
            // Calling FetchNetworkDatabaseServersCommand is taking some time to get the Database count,Hence to stop from DB connection failed form coming,ase we have added asynchronous call 
            Loaded += (s, e) => Dispatcher.BeginInvoke((Action)(() => { ViewModel.FetchNetworkDatabaseServersCommand.Execute(); }), DispatcherPriority.Background, null);
        }

        /// <summary>
        /// Gets or sets the imported view model, kept as DataContext.
        /// </summary>
        [Import(typeof(AddDatabaseViewModel))]
        public AddDatabaseViewModel ViewModel
        {
            get
            {
                return (AddDatabaseViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }
    }
}
