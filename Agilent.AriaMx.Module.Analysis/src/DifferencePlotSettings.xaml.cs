/*
 * A settings control exported for MEF, with a new instance per import, whose imported view model
 * becomes its DataContext and receives a callback that shows a localized yes/no warning box asking
 * about removing a manual setting.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DifferencePlotSettings : UserControl
    {
        public DifferencePlotSettings()
        {
            InitializeComponent();
        }

        [Import]
        public DifferencePlotSettingsViewModel ViewModel { get
            {
                return DataContext as DifferencePlotSettingsViewModel;
            }
            set
            {
                DataContext = value;
                // The view model calls this delegate and gets true only when the user answers Yes
                // to the warning.
                value.RemovedManualSettingMessage = () => this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"), LocalizationManager.Title, MessageBoxCustomButton.YesNo, MessageBoxCustomIcon.Warning) == MessageBoxCustomResult.Yes;
            } }
    }
}
