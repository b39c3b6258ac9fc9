using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Agilent.AriaMx.Module.Communication.ViewModels;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using System.ComponentModel;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Infrastructure;

namespace Agilent.AriaMx.Module.Communication.Views
{
    /// <summary>
    /// Interaction logic for OpticsConfigurationView.xaml
    /// </summary>
    public partial class OpticsConfigurationView : Window
    {
        #region Constructors
        public OpticsConfigurationView()
        {
            this.InitializeComponent();
            ViewModel = new OpticsConfigurationViewModel();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Contains the viewmodel for this view
        /// </summary>
        public OpticsConfigurationViewModel ViewModel
        {
            get { return DataContext as OpticsConfigurationViewModel; }
            // Wires the view model's file, message and close callbacks to this window whenever a
            // non-null view model is assigned.
            set
            {
                DataContext = value;
                if (value != null)
                {
                    value.OpenOpticModuleFileFunction = ShowOpenOpticDialog;
                    value.ShowMessageBoxAction = ((message, caption, button, icon) =>
                    {
                        this.ShowMessageBox(message, caption, button, icon);
                    });
                    value.CloseDialogAction = CloseDialog;
                }
            }
        }
        #endregion

        private void DyeColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            // The picker tells of the change before its binding writes the colour back, so the
            // dye's colour text is set here first.
            ((Model.FilterSetElementsData)((FrameworkElement)sender).DataContext).DyeBrushString = e.NewValue.ToString();
            ViewModel.UpdateDyeColor();
        }
        /// <summary>
        /// Returns the chosen path only for an .xml extension, compared without regard to case;
        /// cancelling or choosing any other type returns null.
        /// </summary>
        private string ShowOpenOpticDialog()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = "XML Files(*.xml)|*.xml";
            dialog.DefaultExt = ".xml";
            if (dialog.ShowDialog() == true)
            {
                string documentPath = dialog.FileName;
                if (System.IO.Path.GetExtension(documentPath).ToLower() == ".xml")
                {
                    return documentPath;
                }
                else
                {
                    this.ShowErrorMessageBox(LocalizationManager.GetLocalizedString("FileTypeNotRecognized"));
                }
            }
            return null;
        }

        private void CloseDialog()
        {
            this.Close();
        }

        //E222 the child dialog must take maintain the window state for the in-state window, so
        //the HelpProvider's state will has the sync with it.
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unlike the instrument explorer, this window really closes and then restores the help
            // state saved before it opened.
            e.Cancel = false;
            //E227 This method restores the previous window state.
            Pages page = (Pages)Enum.Parse(typeof(Pages), HelpProvider.GetPreviousState(), true);
            HelpProvider.SetState(page);
        }
    }
}
