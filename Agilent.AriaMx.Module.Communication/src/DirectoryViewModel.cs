using System;
using System.Collections.Generic;
using System.IO;
using Agilent.AriaMx.Communication;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Microsoft.Practices.ServiceLocation;
using System.Linq;

namespace Agilent.AriaMx.Module.Communication
{
	/// <summary>
	/// Represents a directory that is displayed in the UI.
	/// </summary>
	public class DirectoryViewModel : NotificationObject, ICleanable
	{
		/// <summary>
		/// A shared, data-less placeholder child that makes the tree show an expander before the
		/// real subdirectories are loaded.
		/// </summary>
		internal static DirectoryViewModel MarkerDirectory = new DirectoryViewModel();
		private bool m_isSelected;
		private bool m_isExpanded;
		private readonly FileData m_data;
		private readonly List<FileViewModel> m_files;
		private readonly List<DirectoryViewModel> m_subdirectories;
		private string m_key;

		private IEventAggregator m_eventAggregator;
		private SubscriptionToken m_updateIsSelectedToken;
		private SubscriptionToken m_updateIsExpandedToken;

		public string Name
		{
			get
			{
				return m_data.Name;
			}
		}

		public string FullName
		{
			get
			{
				return m_data.FullName;
			}
		}

		public FileType FileType
		{
			get { return m_data.FileType; }
		}

		public string LastModifiedDate
		{
			get
			{
				// Format to expected types and structure.
				return m_data.ModifiedDate.ToString("dd MMM yyyy hh:mm tt", LocalizationManager.EnUSCulture);
			}
		}

		public bool IsShowCopyDeleteButton
		{
			get
			{
				return m_data.FileType == FileType.Directory;
			}
		}

		public bool IsShowCopyButton
		{
			get
			{
				return m_data.FileType == FileType.ExperimentFile || m_data.FileType == FileType.TemplateFile;
			}
		}

		public FileData FileData
		{
			get { return m_data; }
		}

		public DirectoryViewModel Parent { get; private set; }

		public bool IsSelected
		{
			get
			{
				return m_isSelected;
			}
			set
			{
				if (m_isSelected == value)
				{
					return;
				}
				m_isSelected = value;

				if (m_isSelected)
				{
					// For lazy-loading, get all children if there are none or if this was the item with the markerfile.
					// If Clear() is not performed first, there is a possibility of potentially "double-adding" the items.
					if (m_files.Count == 0 || (m_files.Count == 1 && m_files[0] == FileViewModel.MarkerFile))
					{
						m_files.Clear();
						foreach (FileData child in m_data.SubFiles)
						{
							m_files.Add(new FileViewModel(child, this));
						}
					}

					// Synchronous call
					// Trigger updates to all other directories to reflect the selection.
					m_eventAggregator.GetEvent<SelectedDirectoryChangedEvent>().Publish(new KeyValuePair<string, DirectoryViewModel>(m_key, this));
				}
				else
				{
					// Deselection will remove children. Only add 1 blank child if there were previously a children.
					m_files.Clear();
					// The marker is added only when real files exist, so empty folders show no
					// expander.
					if (m_data.SubFiles.Count > 0)
					{
						m_files.Add(FileViewModel.MarkerFile);
					}
				}

				RaisePropertyChanged(() => IsSelected);
			}
		}

		public bool IsExpanded
		{
			get
			{
				return m_isExpanded;
			}
			set
			{
				if (m_isExpanded == value)
				{
					return;
				}
				m_isExpanded = value;

				if (m_isExpanded)
				{
					// For lazy-loading, get all children if there are none or if this was the item with the markerdirectory.
					// If Clear() is not performed first, there is a possibility of potentially "double-adding" the items.
					if (m_subdirectories.Count == 0 || 
						(m_subdirectories.Count == 1 && m_subdirectories[0] == MarkerDirectory))
					{
						m_subdirectories.Clear();
						// GetDirectories is called again on each expand, so the list reflects the
						// current data and not a cached copy.
						List<FileData> children = m_data.GetDirectories();
						// Get only directories.
						foreach (FileData child in children)
						{
							m_subdirectories.Add(new DirectoryViewModel(child, this));
						}
					}
				}
				else
				{
					// No longer lazy-load. Remove children from the treeview.
					foreach (DirectoryViewModel directory in m_subdirectories)
					{
						if (directory.m_data != null)
						{
							directory.CleanUp();
						}
					}
					m_subdirectories.Clear();
					if (m_data.GetDirectories().Count > 0)
					{
						// Collapsing drops the loaded subtree; the next expand rebuilds it from
						// m_data.
						m_subdirectories.Add(MarkerDirectory); 
					}
				}

				RaisePropertyChanged(() => IsExpanded);
			}
		}

		public List<FileViewModel> Files
		{
			get { return m_files; }
		}

		public List<DirectoryViewModel> Subdirectories
		{
			get { return m_subdirectories; }
		}
		/// <summary>
		/// Used only for MarkerDirectory; m_files and m_subdirectories stay null, so none of their
		/// members may be used on it.
		/// </summary>
		private DirectoryViewModel()
		{
			m_data = null;
			Initialize();
		}

		public DirectoryViewModel(FileData directoryInfo, DirectoryViewModel parent)
		{
			m_data = directoryInfo;
			// Sorts the children to contain the directories first followed by the subfiles.
			m_data.SubFiles = m_data.SubFiles.OrderBy(n => n.IsFile).ToList();
			Parent = parent;

			m_files = new List<FileViewModel>();

			m_subdirectories = new List<DirectoryViewModel>();

			if (m_data.GetDirectories().Count > 0)
			{
				m_subdirectories.Add(MarkerDirectory);
			}

			Initialize();
		}

		private void Initialize()
		{
			var experimentService = ServiceLocator.Current.GetInstance<IExperimentService>();
			m_key = experimentService.SelectedExperimentKey;

			m_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			// Skipping subscription keeps the shared marker from reacting to selection or expand
			// events.
			if (m_data != null) // This is null for the first/temporary directory to hold the markerDirectory.
			{
				InitializeEventAggregator();
			}
		}

		private void InitializeEventAggregator()
		{
			if (m_eventAggregator != null)
			{
				m_updateIsSelectedToken = m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Subscribe(n =>
				{
					if (m_data == null)
					{
						return;
					}

					// A file and a directory can have the same GetHashCode(). As such, an additional check is required to determine
					// if we're going to set the property. Check if this is a directory instead of a file first and the appropriate GetHashCode()
					// has the same GetHashCode() as the one that's being passed in.
					if (n.Key.Equals(m_data.GetHashCode()))
					{
						IsSelected = n.Value;
					}
				}, ThreadOption.UIThread, true);

				m_updateIsExpandedToken = m_eventAggregator.GetEvent<SetExpandDirectoryEvent>().Subscribe(n =>
				{
					if (m_data == null)
					{
						return;
					}
					if (n.Key.Equals(m_data.GetHashCode()))
					{
						// Expand this directory and its parents. This performs the equivalent of selecting the treeview node.
						m_eventAggregator.GetEvent<SetExpandDirectoryEvent>().Publish(new KeyValuePair<int, bool>(m_data.ParentHashCode, n.Value));

						IsExpanded = n.Value;
					}
				}, ThreadOption.PublisherThread, true);
			}
		}

		private void UnsubscribeEventAggregator()
		{
			if (m_eventAggregator != null)
			{
				if (m_updateIsSelectedToken != null)
				{
					m_eventAggregator.GetEvent<SetSelectedDirectoryEvent>().Unsubscribe(m_updateIsSelectedToken);
					m_updateIsSelectedToken = null;
				}

				if (m_updateIsExpandedToken != null)
				{
					m_eventAggregator.GetEvent<SetExpandDirectoryEvent>().Unsubscribe(m_updateIsExpandedToken);
					m_updateIsExpandedToken = null;
				}
			}
		}

		public void CleanUp()
		{
			UnsubscribeEventAggregator();

			for (int i = 0; i < m_subdirectories.Count; i++)
			{
				DirectoryViewModel directory = m_subdirectories[i];
				// Marker entries have no data and never subscribed, so they are skipped.
				if (directory.m_data != null)
				{
					directory.CleanUp();
				}
			}

			m_subdirectories.Clear();
			m_files.Clear();
		}
	}
}
