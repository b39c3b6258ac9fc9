/*
 * A NonShared MEF-exported user control for the allele determination plot settings. When MEF sets
 * the imported view model, the view becomes its data context and gives it two confirmation
 * callbacks. The view model calls these to ask the user a yes/no question before going on. Key
 * presses in the heterozygote name box are passed to a view model command.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Localization;

namespace Agilent.AriaMx.Module.Analysis
{
   /// <summary>
   /// Interaction logic for Allele Determination Plot Setting user controls
   /// </summary>
   [Export]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   public partial class AlleleDeterminationPlotSettings : UserControl
   {
      #region Constructor
      public AlleleDeterminationPlotSettings()
      {
         InitializeComponent();
      }

      #endregion

      #region View Properties
      /// <summary>
      /// MEF sets this once during composition and there is no getter; a null value would throw at
      /// the first callback assignment, because value is dereferenced there.
      /// </summary>
      [Import]
      public AlleleDeterminationPlotSettingsViewModel ViewModel
      {
         set
         {
            DataContext = value;
            // The view model calls this before removing manual settings; the question text is the
            // fixed localized message.
            value.RemovedManualSettingMessage = new Func<bool>(() =>
            {
               var result = false;
               var msgBoxResult = this.ShowMessageBox(LocalizationManager.GetLocalizedString("GenotypeCallRemoveMessage"),
                  LocalizationManager.Title, CommonControls.MessageBoxCustomButton.YesNo,
                  CommonControls.MessageBoxCustomIcon.Question);

               // Any result other than Yes counts as a refusal, so the callback returns true only
               // for an explicit Yes.
               if (msgBoxResult == CommonControls.MessageBoxCustomResult.Yes)
                  result = true;
               else
                  result = false;
               return result;
            });
            // Unlike the callback above, the caller supplies the question text, so the view model
            // decides what the prompt says.
            value.ApplyLastCycleToAllExperimentsFunc = new Func<string, bool>((string message) =>
             {
                var result = false;
               var msgBoxResult = this.ShowMessageBox(message, LocalizationManager.Title,
                  CommonControls.MessageBoxCustomButton.YesNo,
                  CommonControls.MessageBoxCustomIcon.Question);

               if (msgBoxResult == CommonControls.MessageBoxCustomResult.Yes)
                  result = true;
               else
                  result = false;
               return result;
             });
         }
      }

      #endregion

      /// <summary>
      /// A key typed into the heterozygote name marks the name as the user's own, so a change of
      /// the allele dyes no longer overwrites it.
      /// </summary>
      private void HeteroTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         ((AlleleDeterminationPlotSettingsViewModel)DataContext).HeteroTextBoxKeyDownCommand.Execute(null);
      }
   }
}
