/*
 * A modal window that creates its own InstrumentInformationViewModel as DataContext and lets that
 * view model show message boxes owned by this window; CleanUp releases the view model and clears
 * the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Communication
{
    /// <summary>
    /// Interaction logic for InstrumentInformationView.xaml
    /// </summary>
    public partial class InstrumentInformationView : Window, ICleanable
    {
        #region Constructors
        public InstrumentInformationView()
        {
            InitializeComponent();
            ViewModel = new InstrumentInformationViewModel();
            ViewModel.ShowMessageBox = (message, caption, button, icon) => this.ShowMessageBox(message, caption, button, icon);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read back from DataContext, so it returns null once DataContext holds anything else.
        /// </summary>
        public InstrumentInformationViewModel ViewModel
        {
            get { return DataContext as InstrumentInformationViewModel; }
            set { DataContext = value; }
        }
        #endregion

        #region ICleanable Members

        public void CleanUp()
        {
            ViewModel.CleanUp();
            ViewModel = null;
        }

        #endregion

    }
}
