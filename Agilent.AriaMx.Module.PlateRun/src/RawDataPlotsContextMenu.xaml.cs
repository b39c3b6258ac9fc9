/*
 * Code-behind for a WPF context menu used with the raw data plots. The constructor only loads the
 * XAML markup, so the menu's items, bindings and the handlers they call are whatever that markup
 * declares. No state is kept in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Module.PlateSetup;
using System.ComponentModel.Composition;
using System.Xml.Serialization;
using Agilent.AriaMx.Module.ThermalProfile;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Analysis;
using Agilent.AriaMx.Model.Analysis;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using Agilent.AriaMx.Infrastructure.ReportServices;


namespace Agilent.AriaMx.Module.PlateRun
{
    /// <summary>
    /// Interaction logic for RawDataPlotsContextMenu.xaml
    /// </summary>
    public partial class RawDataPlotsContextMenu : ContextMenu
    {
        public RawDataPlotsContextMenu()
        {
            // Loads the XAML markup; named elements and handlers from the markup can only be used
            // after this call.
            InitializeComponent();
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
