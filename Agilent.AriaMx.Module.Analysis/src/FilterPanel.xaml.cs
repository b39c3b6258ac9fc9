/*
 * Code-behind for a filter panel that MEF exports with a new instance per import, taking its view
 * model by property import and using it as DataContext. FilterType and FilterPanelPage pass values
 * on to that view model, checkbox clicks send the element's text to it, and the colour picker
 * handlers use two flags to tell a user's pick from a change coming from the binding, calling
 * SelectColorPanelOpen with false as a pick starts and true when it ends.
 */
namespace Agilent.AriaMx.Module.Analysis
{
    using Agilent.AriaMx.Infrastructure;
    using Agilent.AriaMx.Model.Analysis;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Windows.Controls;


    /// <summary>
    /// Interaction logic for FilterPanel.xaml
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public partial class FilterPanel
    {
        #region Fields
        private FilterPanelViewModel m_filterPanelViewModel;
        /// <summary>
        /// Set when the mouse is pressed on a colour picker; cleared once that pick is applied or
        /// when the view model invokes IsCustomizeColorAction.
        /// </summary>
        private bool m_isColorPickerClick = false;
        /// <summary>
        /// Set by a left-button press on a colour picker; cleared when the picker later loses focus
        /// while closed.
        /// </summary>
        private bool m_isInAdvancedMode = false;
        #endregion Fields

        public FilterPanel()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty FilterTypeProperty = DependencyProperty.Register("FilterType", typeof(FilterType), typeof(FilterPanel), new UIPropertyMetadata(default(FilterType)));
        public static readonly DependencyProperty FilterPanelPageProperty = DependencyProperty.Register("FilterPanelPage", typeof(Pages), typeof(FilterPanel), new UIPropertyMetadata(Pages.SetAnalysisCriteriaPage));

        public FilterType FilterType
        {
            get
            {
                return (FilterType)GetValue(FilterTypeProperty);
            }
            set
            {
                SetValue(FilterTypeProperty, value);
                // Only assignments made through this wrapper reach the view model; bindings and
                // other SetValue callers change the dependency property without forwarding.
                if (ViewModel != null)
                {
                    ViewModel.FilterType = value;
                }
            }
        }

        public Pages FilterPanelPage
        {
            get
            {
                return (Pages)GetValue(FilterPanelPageProperty);
            }
            set
            {
                SetValue(FilterPanelPageProperty, value);
                if (ViewModel != null)
                {
                    ViewModel.FilterPanelPage = value;
                }
            }
        }

        [Import]
        public FilterPanelViewModel ViewModel
        {
            get
            {
                // Reads DataContext rather than m_filterPanelViewModel, so this returns null
                // whenever DataContext holds another type.
                return this.DataContext as FilterPanelViewModel;
            }
            set
            {
                // Lets the view model clear the click flag, so a colour change it causes
                // afterwards is not taken as a user pick.
                value.IsCustomizeColorAction = () => { this.m_isColorPickerClick = false; };
                m_filterPanelViewModel = value;
                // A FilterType set before the import had no view model to reach, so the current
                // value is copied in here.
                m_filterPanelViewModel.FilterType = this.FilterType;
                this.DataContext = m_filterPanelViewModel;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            FilterPanelViewModel filterPanelViewModel = this.DataContext as FilterPanelViewModel;
            // The view model is told which element changed by the checkbox's displayed text.
            filterPanelViewModel.OnFilterElementSelectionChanged((sender as CheckBox).Content.ToString());
        }

        private void FilterElementColorPicker_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The preview event runs before the picker handles the press, so the flag is already
            // set when SelectedColorChanged fires for this pick.
            this.m_isColorPickerClick = true;

            this.ViewModel.SelectColorPanelOpen(false);
        }

        private void FilterElementColorPicker_SelectedColorChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Windows.Media.Color> e)
        {
            ColorPicker colorPicker = (ColorPicker)sender;
            // Colour changes that come from the binding rather than a click are ignored here. A
            // picked colour becomes the element's brush, which the view model hands to its dye or
            // target.
            if (m_isColorPickerClick)
            {
                ((FilterElementData)colorPicker.DataContext).ElementColorBrush = new SolidColorBrush(e.NewValue);
                this.ViewModel.SelectColorPanelOpen(true);
                this.m_isColorPickerClick = false;
            }
        }

        private void FilterElementColorPicker_LostFocus(object sender, RoutedEventArgs e)
        {
            ColorPicker colorPicker = (ColorPicker)sender;
            // Losing focus while the popup is still open leaves the flag set, so the panel is only
            // reported open again after the picker has closed.
            if (m_isInAdvancedMode == true && colorPicker.IsOpen == false)
            {
                this.ViewModel.SelectColorPanelOpen(true);
                this.m_isInAdvancedMode = false;
            }
        }

        private void FilterElementColorPicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.m_isInAdvancedMode = true;
            this.ViewModel.SelectColorPanelOpen(false);
        }
    }
}
