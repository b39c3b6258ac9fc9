using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Util;
using Agilent.AriaMx.UndoRedo;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis.Results;

namespace Agilent.AriaMx.Module.PlateSetup
{
    /// <summary>
    /// View Model for the WellTypesSettingPanel view
    /// </summary>
    public partial class WellTypesSettingPanelViewModel : PlateSetupViewModelBase, IDataErrorInfo, INotifyAction
    {
    }
}
