/*
 * Hosts the general settings panel and links it to its view model. The constructor gets a
 * GeneralSettingsViewModel from the service locator, and assigning it as ViewModel also makes it
 * the DataContext and points the view model's ShowMessageBoxAction at this control's
 * ShowMessageBox. Validation errors on the days box and the lockout minutes box are copied into
 * two separate view model flags. Setting RestoreDefault to true asks the view model to restore
 * defaults, and unloading the control clears the error state of both boxes.
 */
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Agilent.AriaMx.CommonControls;

namespace Agilent.AriaMx.Module.UserManagement
{
    /// <summary>
    /// Interaction logic for GeneralSettingsControl.xaml
    /// </summary>
    public partial class GeneralSettingsControl : UserControl
    {
        /// <summary>
        /// WPF calls OnRestoredefault only when the effective value changes, so setting true twice
        /// in a row restores only once unless the value returns to false in between.
        /// </summary>
        public static readonly DependencyProperty RestoreDefaultProperty
                                           = DependencyProperty.Register("RestoreDefault", 
                                            typeof(bool),
                                            typeof(GeneralSettingsControl),
                                            new UIPropertyMetadata(OnRestoredefault));

        public GeneralSettingsControl()
        {
            InitializeComponent();
            // This goes through the ViewModel setter, so the DataContext and the message box hook
            // are set together.
            ViewModel = ServiceLocator.Current.GetInstance<GeneralSettingsViewModel>();
            this.Unloaded += (s, e) =>
                {
                    Infrastructure.ValidationBehavior.ClearHasErrorProperty(noOfDaysTextBox);
                    Infrastructure.ValidationBehavior.ClearHasErrorProperty(lockoutminutesTextBox);
                };
        }

        [Import]
        public GeneralSettingsViewModel ViewModel
        {
            get
            {
                return this.DataContext as GeneralSettingsViewModel;
            }

            set
            {
                this.DataContext = value;

                if (value != null)
                {
                    var onAddScreenClosingConfViewModel = value;
                    // The message box request is forwarded to ShowMessageBox unchanged, with all
                    // four arguments.
                    onAddScreenClosingConfViewModel.ShowMessageBoxAction = (arg1, arg2, arg3, arg4) => this.ShowMessageBox(arg1, arg2, arg3, arg4);

                }
            }
        }

        /// <summary>
        /// A days or minutes value the validator refuses keeps the dialog from closing until it is mended.
        /// </summary>
        private void NumberTextBox_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            // This reads the box's overall HasError state rather than the event's add or remove
            // action, so the flag matches the box after each error change.
            bool hasError = Validation.GetHasError((TextBox)sender);
            if (sender == noOfDaysTextBox)
            {
                ViewModel.HasError = hasError;
            }
            else
            {
                ViewModel.AutoLockValueError = hasError;
            }
        }

        public bool RestoreDefault
        {
            get { return (bool)GetValue(RestoreDefaultProperty); }
            set { SetValue(RestoreDefaultProperty, value); }
        }

        static void OnRestoredefault(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var onAddScreenClosingConfControl = d as GeneralSettingsControl;
            if (onAddScreenClosingConfControl != null)
            {
                bool value = (bool)e.NewValue;
                // A false value does nothing, and nothing happens before a view model is assigned.
                if (value && onAddScreenClosingConfControl.ViewModel != null)
                {
                    onAddScreenClosingConfControl.ViewModel.RestoreDefaultSettings();
                }
            }
        }
    }
}
