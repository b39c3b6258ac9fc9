/*
 * A NonShared MEF-exported user control for the amplification plot settings. When MEF sets the
 * imported view model, the view wires three callbacks into it: two that open baseline correction
 * or crosstalk settings as modal dialogs, and one yes/no confirmation. Those dialogs take their
 * view models from the imported properties and copy the plate index, run screen set model and
 * other context from this view's view model. When an event aggregator is injected, the view
 * subscribes to an unsubscribe event keyed on ViewModel.Key. When that event fires, it drops the
 * subscription and releases its spinner controls.
 */
using Agilent.AriaMx.Infrastructure;
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Analysis.Views;
using Microsoft.Practices.Prism.Events;

namespace Agilent.AriaMx.Module.Analysis.PlotSetting
{
   /// <summary>
   /// Interaction logic for AmpPlotSetting.xaml
   /// </summary>
   [Export]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   public partial class AmpPlotSetting : UserControl
   {
      #region Fields

      IEventAggregator m_eventAggregator;
      Microsoft.Practices.Prism.Events.SubscriptionToken m_unsubscribeEventAggregatorToken;

      #endregion

      #region Constructor

      public AmpPlotSetting()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Plot setting constructor with EventAggregator
      /// as parameter
      /// </summary>
      /// <param name="eventAggregator"></param>
      [ImportingConstructor]
      public AmpPlotSetting(IEventAggregator eventAggregator)
         : this()
      {
         m_eventAggregator = eventAggregator;

         // Only with an aggregator does the view listen for the unsubscribe event, and CleanUp
         // runs only from that handler, so without one the spinners are never released by this
         // control.
         if (m_eventAggregator != null)
         {
            InitializeEventsAggregator();
         }
      }

      #endregion

      #region View Properties
      [Import]
      public AmpPlotSettingViewModel ViewModel
      {
         get
         {
            // Yields null when the data context holds anything other than this view model type.
            return DataContext as AmpPlotSettingViewModel;
         }
         set
         {
            // The dialog-opening methods read PlateIndex, Key and other values through ViewModel,
            // so they rely on this assignment.
            DataContext = value;
            //initialize call back function in the view model
            value.OpenBaselineCorrectionSettingsDialog = new Func<bool>(OpenBaselineCorrectionSettingsDialog);
            // Returns true only when the user answers Yes to the localized remove-settings
            // question.
            value.RemovedManualSettingMessage = new Func<bool>(() =>
            {
               var result = false;
               var msgBoxResult = this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"),
                  LocalizationManager.Title, CommonControls.MessageBoxCustomButton.YesNo,
                  CommonControls.MessageBoxCustomIcon.Question);

               if (msgBoxResult == CommonControls.MessageBoxCustomResult.Yes)
                  result = true;
               else
                  result = false;

               return result;
            });
            value.OpenCrossTalkSettingsDialog = new Func<bool>(OpenCrossTalkSettingsDialog);
         }
      }

      [Import]
      public ThresholdFluorescenceDataControl ThresholdFluorescenceDataControl
      {
         set
         {
            thresholdFluorescenceContentControl.Content = value;
            // The embedded threshold control shows its lock in this view.
            value.ViewModel.ShowLock = true;
         }
      }

      [Import]
      public BaselineCorrectionSettingsViewModel BaselineCorrectionSettingsViewModel
      {
         get; set;
      }

      [Import]
      public CrosstalkSettingsViewModel CrosstalkSettingsViewModel
      {
         get; set;
      }

      #endregion

      #region Methods

      private bool OpenBaselineCorrectionSettingsDialog()
      {
         BaselineCorrectionSettingsView dialog = new BaselineCorrectionSettingsView();
         // The instance held in BaselineCorrectionSettingsViewModel is reused each time the dialog
         // opens, so it keeps state between openings.
         dialog.DataContext = BaselineCorrectionSettingsViewModel;
         dialog.ViewModel.PlateIndex = ViewModel.PlateIndex;
         dialog.ViewModel.MultiPlateRunScreenSetModel = ViewModel.MultiPlateRunScreenSetModel;
         // Gives the view model the dialog's own close method, so it can end the modal dialog.
         dialog.ViewModel.CloseBaselineCorrectionSettingsDialog = dialog.CloseDialog;
         // Owning the dialog by the main window ties the modal dialog to the application window.
         dialog.Owner = Application.Current.MainWindow;

         dialog.ShowDialog();
         // ShowDialog blocks until the dialog closes, so the result is read only after the user
         // has finished.
         return dialog.DialogResult.Value;
      }

      public bool OpenCrossTalkSettingsDialog()
      {
         CrosstalkSettingsDialog crosstalkDialog = new CrosstalkSettingsDialog();
         crosstalkDialog.DataContext = CrosstalkSettingsViewModel;
         crosstalkDialog.ViewModel.PlateIndex = ViewModel.PlateIndex;
         crosstalkDialog.ViewModel.MultiPlateRunScreenSetModel = ViewModel.MultiPlateRunScreenSetModel;
         // The crosstalk dialog is told whether the run holds multiple experiments.
         crosstalkDialog.ViewModel.IsMEA = ViewModel.IsMultipleExperimentsType;
         crosstalkDialog.ViewModel.CloseDialogAction = crosstalkDialog.CloseDialog;
         crosstalkDialog.ViewModel.AuditTrailService = ViewModel.AuditTrailService;
         // The shared key ties the dialog's view model to the same view model identity used by
         // this view.
         crosstalkDialog.ViewModel.Key = ViewModel.Key;
         crosstalkDialog.Owner = Application.Current.MainWindow;
         crosstalkDialog.ShowDialog();

         return crosstalkDialog.DialogResult.Value;
      }

      private void InitializeEventsAggregator()
      {
         // The subscription keeps a strong reference to its handler and runs it on the publisher
         // thread. The filter compares the published key with ViewModel.Key when the event is
         // raised, so only the view whose key matches reacts.
         m_unsubscribeEventAggregatorToken = m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Subscribe((n) =>
         {
            UnsubscribeEventAggregatorEvents();
         }, Microsoft.Practices.Prism.Events.ThreadOption.PublisherThread, true, (n) => n == ViewModel.Key);
      }

      /// <summary>
      /// Clean up method that releases the spinner controls
      /// </summary>
      private void CleanUp()
      {
         // Releases the three spinners declared in the XAML layout.
         thresholdFluorescenceStartCycleSpinner.CleanUp();
         thresholdFluorescenceEndCycleSpinner.CleanUp();
         sigmaMultiplierSpinner.CleanUp();
      }

      /// <summary>
      /// Unsubscribe Event Aggregator Events
      /// </summary>
      private void UnsubscribeEventAggregatorEvents()
      {
         if (m_eventAggregator == null)
            return;

         if (m_unsubscribeEventAggregatorToken != null)
         {
            m_eventAggregator.GetEvent<UnsubscribeEventAggregatorEvents>().Unsubscribe(m_unsubscribeEventAggregatorToken);
            // Clearing the token makes a repeated call skip the unsubscribe step, though CleanUp
            // still runs again.
            m_unsubscribeEventAggregatorToken = null;
         }

         //perform clean up method before objects go out of scope
         CleanUp();
      }

      #endregion

   }
}
