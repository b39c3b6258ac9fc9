using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

using Microsoft.Win32;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.ServiceLocation;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.CommonControls;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Storage;
using Agilent.AriaMx.ModelNew.PlateRun;

namespace Agilent.AriaMx
{
	/// <summary>
	/// The application window.
	/// </summary>
	[Export]
	public partial class AriaMxShell : Window
	{
		private MemoryMonitorHelper m_memoryMonitorHelper;

		/// <summary>
		/// AriaMxShell constructor.
		/// </summary>
		public AriaMxShell()
		{
			// OverrideMetadata may be called only once per type in a process, so a second
			// AriaMxShell would throw here. It has to run before InitializeComponent so the parsed
			// elements pick up the new default font.
			FrameworkPropertyMetadata metaData = new FrameworkPropertyMetadata();
			metaData.DefaultValue = new FontFamily("Trebuchet MS");
			TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), metaData);
			FrameworkPropertyMetadata textBlockMetaData = new FrameworkPropertyMetadata();
			textBlockMetaData.DefaultValue = new FontFamily("Trebuchet MS");
			TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), textBlockMetaData);
			InitializeComponent();
			SetWindowSize();
			m_memoryMonitorHelper = new MemoryMonitorHelper();
		}

		/// <summary>
		/// The Event Aggregator.
		/// </summary>
		[Import]
		public IEventAggregator EventAggregator
		{
			get;
			set;
		}

		/// <summary>
		/// The Experiment Container.
		/// </summary> 
		[Import]
		public IExperimentsContainer ExperimentContainer
		{
			get;
			set;
		}

		/// <summary>
		/// The Experiment Service.
		/// </summary>
		[Import]
		public IExperimentService ExperimentService
		{
			get;
			set;
		}

		/// <summary>
		/// Sets the ViewModel, which bind to this AriaMxShell window.
		/// </summary>
		[Import]
		public AriaMxShellViewModel ViewModel
		{
			set
			{
				// MEF sets this import, and the view model becomes the window's binding source.
				// There is no getter.
				DataContext = value;
			}
		}

		/// <summary>
		/// Event handler executed when CTRL + F4 is pressed.
		/// </summary>
		private void CloseApplication(object sender, ExecutedRoutedEventArgs e)
		{
			// Closing the window (ShutdownMode is OnMainWindowClose) lets Window_Closing cancel the exit.
			Close();
		}

		/// <summary>
		/// Event handler executed when the window closing.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Check whether the selected experiment is a monitor experiment
			bool isMonitorExperiment = false;
			MultiPlateRunScreenSetModel experiment = ExperimentContainer.GetExperiment(ExperimentService.SelectedExperimentKey) as MultiPlateRunScreenSetModel;
			// The monitor check looks only at the first plate. Monitor experiments never get the
			// unsaved-changes prompts.
			if (experiment != null && experiment.PlateCount > 0)
			{
				isMonitorExperiment = experiment[0].CurrentProtocolType == ProtocolType.Monitor;
			}
			// Release instrument monitoring
			List<String> experimentKeysConnectedToInstruments = ExperimentService.IsExperimentConnectedToInstument.Where(exp => exp.Value).
				Select(exp => exp.Key).ToList<string>();

			// Declining the release cancels the close before any save prompt is shown.
			if (experimentKeysConnectedToInstruments.Count() > 0)
			{
				MessageBoxCustomResult releaseMonitoringDialogResult = this.ShowMessageBox(
					LocalizationManager.GetLocalizedString("CloseExperimentReleaseMonitoringMessage"),
					LocalizationManager.PlateRun,
					MessageBoxCustomButton.YesNo,
					MessageBoxCustomIcon.Question);

				if (releaseMonitoringDialogResult == MessageBoxCustomResult.Yes)
				{
					foreach (string experimentKey in experimentKeysConnectedToInstruments)
					{
						EventAggregator.GetEvent<ReleaseInstrumentMonitoringEvent>().Publish(experimentKey);
					}
				}
				else
				{
					e.Cancel = true;
					return;
				}
			}

			// Unsaved experiments
			int totalUnsavedExperiments = ExperimentService.TotalUnsavedExperiments();
			// With several experiments open, one combined prompt covers every unsaved experiment.
			// Yes closes without saving, No keeps the window open.
			if (totalUnsavedExperiments >= 1 && ExperimentService.Count > 1 && !isMonitorExperiment)
			{
				MessageBoxCustomResult yesNoDialogResult = this.ShowMessageBox(
					LocalizationManager.GetLocalizedString("UnsavedExperimentsMessage"),
					LocalizationManager.Title,
					MessageBoxCustomButton.YesNoDefaultNo,
					MessageBoxCustomIcon.Question);

				if (yesNoDialogResult == MessageBoxCustomResult.No)
				{
					e.Cancel = true;
					return;
				}
			}
			else if (totalUnsavedExperiments == 1 && !isMonitorExperiment)
			{
				string selectedExperimentKey = ExperimentService.SelectedExperimentKey;
				// With a single experiment open the undo check is skipped and isDirty stays true,
				// but the prompt below needs more than one experiment, so only the save prompt
				// further down can appear.
				bool isDirty = true;
				if (ExperimentService.Count != 1)
				{
					Dictionary<String, Agilent.AriaMx.UndoRedo.IActionManager> expUndoMgrList = ExperimentService.GetUndoRedoManagers(selectedExperimentKey);
					if (expUndoMgrList != null)
					{
						isDirty = expUndoMgrList.Any(n => n.Value.IsChanged);
					}
				}
				if (isDirty && ExperimentService.Count > 1)
				{
					Console.WriteLine(isDirty);
					Console.WriteLine(ExperimentService.Count);
					MessageBoxCustomResult yesNoDialogResult = this.ShowMessageBox(
						LocalizationManager.GetLocalizedString("UnsavedExperimentMessage"),
						LocalizationManager.Title,
						MessageBoxCustomButton.YesNoDefaultNo,
						MessageBoxCustomIcon.Question);

					if (yesNoDialogResult == MessageBoxCustomResult.No)
					{
						e.Cancel = true;
						return;
					}
				}

				// A null manager list means nothing is offered for saving and the close goes
				// ahead.
				Dictionary<String, Agilent.AriaMx.UndoRedo.IActionManager> undoRedoMgrList = ExperimentService.GetUndoRedoManagers(selectedExperimentKey);
				if (undoRedoMgrList != null)
				{
					bool isActionManagerDirty = undoRedoMgrList.Any(n => n.Value.IsChanged);
					if (isActionManagerDirty)
					{
						// An experiment with no plates cannot be saved, so Yes closes and discards
						// it while No cancels.
						if (experiment != null && experiment.PlateCount == 0)
						{
							MessageBoxCustomResult msgResult = this.ShowMessageBox(
								LocalizationManager.GetLocalizedString("CannotSaveEmptyProjectMessage"),
								LocalizationManager.Title,
								MessageBoxCustomButton.YesNoDefaultNo,
								MessageBoxCustomIcon.Question);

							if (msgResult == MessageBoxCustomResult.No)
							{
								e.Cancel = true;
								return;
							}
						}
						else
						{
							// "{0}{1}{1}{2}" puts a blank line between the modified message and
							// the save question.
							MessageBoxCustomResult yesNoDialogResult = this.ShowMessageBox(
							string.Format("{0}{1}{1}{2}",
							ExperimentService.IsSelectedExperimentSupportMEA ? LocalizationManager.GetLocalizedString("ProjectModifiedMessage") : LocalizationManager.GetLocalizedString("ExperimentModifiedMessage"),
							Environment.NewLine,
							LocalizationManager.GetLocalizedString("SaveChangesMessage")),
							LocalizationManager.Title,
							MessageBoxCustomButton.YesNoCancel,
							MessageBoxCustomIcon.Question);

							if (yesNoDialogResult == MessageBoxCustomResult.Yes)
							{
								if (ApplicationConfigurations.InComplianceMode)
								{
									// The flag tells subscribers whether the experiment already
									// has a saved id.
									EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, ((IExtendedExperimentService)ExperimentService).SavedExperimentId.ContainsKey(selectedExperimentKey)));
								}
								else
								{
									// Cleared first, so a save that is cancelled or fails keeps the window open.
									ExperimentService.IsExperimentSuccesfullySaved = false;
									// The published flag is true only when the stored file's base
									// name equals the current experiment name. For example,
									// "D:\runs\Run1" with the name "Run1" gives true.
									if (ExperimentService.SavedFileName.ContainsKey(selectedExperimentKey))
									{
										if (Path.GetFileNameWithoutExtension(ExperimentService.SavedFileName[selectedExperimentKey]).Equals(ExperimentService.SelectedExperimentName))
										{
											EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, true));
											ExperimentService.CloseApplicationAfterExperimentSaved = true;
										}
										else
										{
											EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, false));
											ExperimentService.CloseApplicationAfterExperimentSaved = true;
										}

										// A file kept under the temp folder needs a real location.
										// Cancelling the dialog cancels the close, and a new name
										// triggers a second save.
										if (ExperimentService.SavedFileName[selectedExperimentKey].Contains(Path.GetTempPath()))
										{
											string fileName = ShowSaveExperimentDialog();
											if (string.IsNullOrEmpty(fileName))
											{
												e.Cancel = true;
												return;
											}
											ExperimentService.SavedFileName[selectedExperimentKey] = fileName;
											EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, Path.GetFileNameWithoutExtension(ExperimentService.SavedFileName[selectedExperimentKey]).Equals(ExperimentService.SelectedExperimentName)));
										}
									}
									else
									{
										EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, false));
										ExperimentService.CloseApplicationAfterExperimentSaved = true;
									}

									// A file still under the temp folder keeps its name and moves
									// to the download folder. For example, "%TEMP%\Run1.x" becomes
									// "<download path>\Run1.x", and it is then saved again.
									if (ExperimentService.SavedFileName.ContainsKey(selectedExperimentKey) && ExperimentService.SavedFileName[selectedExperimentKey].Contains(Path.GetTempPath()))
									{
										FileInfo fileInfo = new FileInfo(ExperimentService.SavedFileName[selectedExperimentKey]);
										IStorage storage = ServiceLocator.Current.GetInstance<IStorage>();
										string newFilename = Path.Combine(storage.GetExperimentDownloadFilePath(), fileInfo.Name);
										ExperimentService.SavedFileName[selectedExperimentKey] = newFilename;
										EventAggregator.GetEvent<SaveCurrentExperimentEvent>().Publish(new KeyValuePair<string, bool>(selectedExperimentKey, Path.GetFileNameWithoutExtension(ExperimentService.SavedFileName[selectedExperimentKey]).Equals(ExperimentService.SelectedExperimentName)));
									}

									// Any save that did not succeed keeps the window open.
									if (!ExperimentService.IsExperimentSuccesfullySaved)
									{
										e.Cancel = true;
										return;
									}
								}
							}
							else if (yesNoDialogResult == MessageBoxCustomResult.Cancel)
							{
								e.Cancel = true;
								return;
							}
						}
					}
				}
			}

			// Reached only when the close was not cancelled. The notify icon is removed before
			// views and view models get the closing event.
			if (m_memoryMonitorHelper != null)
			{
				m_memoryMonitorHelper.DisposeNotifyIcon();
			}

			// call close method from each view/viewmodel to make any close actions
			EventAggregator.GetEvent<ApplicationClosingEvent>().Publish(0);
		}

		/// <summary>
		/// Show the Save Experiment dialog for the current experiment
		/// </summary>
		/// <returns>File name selected.</returns>
		private string ShowSaveExperimentDialog()
		{
			if (ApplicationConfigurations.InComplianceMode)
			{
				FileNameDialog fnameDialog = new FileNameDialog();
				fnameDialog.Owner = System.Windows.Application.Current.MainWindow;
				bool? fnameDialogResult = fnameDialog.ShowDialog();
				// The compliance dialog's FileName is returned as entered, with no length check or
				// added extension.
				if (fnameDialogResult == true && fnameDialogResult != null)
				{
					return fnameDialog.FileName;
				}
			}
			else
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.FileName = ExperimentService.SelectedExperimentName;
				if (ExperimentService.IsSelectedExperimentSupportMEA)
				{
					sfd.Filter = StorageData.s_fileDialogProjectExperimentOnlyFilter;
					sfd.DefaultExt = StorageData.PROJECT_EXT;
				}
				else
				{
					sfd.Filter = StorageData.s_fileDialogSingleExperimentOnlyFilter;
					sfd.DefaultExt = StorageData.EXPERIMENT_EXT;
				}
				bool? fnameDialogResult = sfd.ShowDialog();
				if (fnameDialogResult == true && fnameDialogResult != null)
				{
					// A base name over 90 characters is cut to its first 90 characters only if the
					// user agrees. Otherwise null is returned, which the caller treats like a
					// cancelled dialog.
					if (Path.GetFileNameWithoutExtension(sfd.SafeFileName).Length > 90)
					{
						MessageBoxCustomResult nameSizeDialogResult = this.ShowMessageBox(
							string.Format(LocalizationManager.GetLocalizedString("MaxLengthOfExperimentFilenameMessage"), 90),
							LocalizationManager.Title,
							MessageBoxCustomButton.YesNo,
							MessageBoxCustomIcon.Question);

						if (nameSizeDialogResult == MessageBoxCustomResult.Yes)
						{
							string selectedFileName = Path.GetFileNameWithoutExtension(sfd.SafeFileName).Substring(0, 90);
							// The directory is kept and the default extension is added back. For
							// example, a 95-character name becomes "<dir>\<first 90 chars>" plus
							// the extension.
							string truncatedFileName = string.Format(@"{0}\{1}", Path.GetDirectoryName(sfd.FileName), selectedFileName);
							truncatedFileName = truncatedFileName.AddDefaultFileExtension(sfd.DefaultExt);
							return truncatedFileName;
						}
						return null;
					}

					return sfd.FileName.AddDefaultFileExtension(sfd.DefaultExt);
				}
			}
			// Null means no file was chosen.
			return null;
		}

		/// <summary>
		/// Event handler executed when a mouse down on the border.
		/// </summary>
		// This is to handle the mouse down event of mouse down on lab(yellow) part which
		// currently is being used as a window being maximized when mouse down event comes out of the mainContentControl.
		private void Border_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Event handler executed when a file is dropped on the window.
		/// </summary>
		private void Window_Drop(object sender, System.Windows.DragEventArgs e)
		{
			EventAggregator.GetEvent<OpenDragFileEvent>().Publish(e);
		}

		/// <summary>
		/// Event handler executed when the window loaded.
		/// </summary>
		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			// A failure here is only logged, so loading carries on.
			try
			{
				// Specify system-wide parameter: set the foreground lock timeout to zero
				WindowHelper.SystemParametersInfo(0x2001, 0, 0, 1);
			}
			catch (Exception ex)
			{
				Util.Logger.Log(ex);
			}

			// Queued at ContextIdle, which is below Background, so it runs after the Invoke below
			// has made the window visible and pending layout and render work is done; only then is
			// the splash closed and the login or foreground call made.
			Application.Current.Dispatcher.BeginInvoke((Action)delegate()
			{
				// Close the SPLASH screen
				App.Splash.CloseSplash();
				App.Splash = null;
				if (ApplicationConfigurations.InComplianceMode)
				{
					// Display Login dialog
					ILoginDialog login = ServiceLocator.Current.GetInstance<ILoginDialog>();
					((Window)login).Owner = this;
					((Window)login).ShowDialog();
				}
				else
				{
					// Make sure the app is pulled to the top.
					WindowHelper.SetForegroundWindow(this, Process.GetCurrentProcess().MainWindowHandle, 500);
				}
			}, System.Windows.Threading.DispatcherPriority.ContextIdle);

			// Invoke blocks until the Background-priority work queued before it has run.
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				Visibility = System.Windows.Visibility.Visible;
			}), System.Windows.Threading.DispatcherPriority.Background);

			// Subscribe to the experiment file drop enabled event
			EventAggregator.GetEvent<ExperimentFileDropEnabledEvent>().Subscribe(allowDrop =>
			{
				AllowDrop = allowDrop;
			}, ThreadOption.UIThread, true);

			EventAggregator.GetEvent<CustomizeTargetColorEvent>().Subscribe(
			targetColor =>
			{
				if (targetColor.Value.Value)
				{
					// The color picker dialog opens but closes immediately upon load	
					Activate();
				}
			}, ThreadOption.UIThread, true);
		}

		/// <summary>
		/// Event handler executed when a file is dragged over the window.
		/// </summary>
		private void Window_DragOver(object sender, System.Windows.DragEventArgs e)
		{
			DisAllowFileDragDrop(e);
		}

		/// <summary>
		/// Event handler executed when a file is dragged within the window.
		/// </summary>
		private void Window_DragEnter(object sender, System.Windows.DragEventArgs e)
		{
			DisAllowFileDragDrop(e);
		}

		/// <summary>
		/// Event handler executed when a file is dragged away leaving the window.
		/// </summary>
		private void Window_DragLeave(object sender, System.Windows.DragEventArgs e)
		{
			DisAllowFileDragDrop(e);
		}

		/// <summary>
		/// Windows event handler for Deactivation event.
		/// </summary>
		private void Window_Deactivated(object sender, EventArgs e)
		{
			EventAggregator.GetEvent<AppWindowDeactivateEvent>().Publish(true);
		}

		/// <summary>
		/// In compliance, we do not allow drag and drop of any file
		/// </summary>
		private void DisAllowFileDragDrop(System.Windows.DragEventArgs e)
		{
			if (ApplicationConfigurations.InComplianceMode)
			{
				// Only file-drop payloads are refused in compliance mode. Other data keeps its
				// default drag handling.
				if (e.Data != null && e.Data.GetFormats().Contains(System.Windows.DataFormats.FileDrop))
				{
					e.Effects = System.Windows.DragDropEffects.None;
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Set the window size.
		/// </summary>
		private void SetWindowSize()
		{
			// Set this window minimum width and height
			double tempValue;
			// A missing setting falls back to 1024 by 728. An unparsable one leaves tempValue at
			// 0, giving no minimum.
			Double.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("DefaultMinApplicationWidth") ?? "1024", out tempValue);
			MinWidth = tempValue;
			Double.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("DefaultMinApplicationHeight") ?? "728", out tempValue);
			MinHeight = tempValue;

			// Set window size based on primary screen size
			double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
			double primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
			// On a 1920 by 1080 screen, the width is 1344 and Left is 288. The height of 648 is
			// below 728, so Height is left unset and Top is (1080 - 728) / 2 = 176.
			double windowsWidth = primaryScreenWidth * .7;
			double windowsHeight = primaryScreenHeight * .6;

			// Center the window on the primary screen
			if (windowsWidth > MinWidth)
			{
				Width = windowsWidth;
				Left = (primaryScreenWidth - windowsWidth) / 2;
			}
			else
			{
				// When the scaled size is not above the minimum, the window is centred as if it
				// were exactly the minimum size.
				Left = (primaryScreenWidth - MinWidth) / 2;
			}
			if (windowsHeight > MinHeight)
			{
				Height = windowsHeight;
				Top = (primaryScreenHeight - windowsHeight) / 2;
			}
			else
			{
				Top = (primaryScreenHeight - MinHeight) / 2;
			}

			Visibility = System.Windows.Visibility.Visible;
		}
	}
}
