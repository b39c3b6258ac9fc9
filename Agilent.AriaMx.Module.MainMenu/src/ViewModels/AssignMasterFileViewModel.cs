/*
 * Lets the user choose a folder for a master file and holds the master file name, using a fixed
 * default name when none is set. Folder selection goes through a dialog delegate that the view
 * assigns.
 */
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.ViewModel;
using System;
using System.Windows.Input;

namespace Agilent.AriaMx.Module.MainMenu.ViewModels
{
    public class AssignMasterFileViewModel : NotificationObject
    {
        #region Private Members
        private string m_masterFilename;
        private string m_selectedFolder;
        #endregion Private Members

        #region Constructor
        public AssignMasterFileViewModel()
        {
            // Commands are created here, so SelectFolderCommand exists as soon as the object is
            // constructed.
            InitializeCommands();
        }
        #endregion Constructor

        #region Public Properties
        public string MasterFilename
        {
            get
            {
                // A null or empty stored name is never returned; the getter falls back to
                // "SoftwareAlgorithmMasterFile.OQ", so setting "" reads back as that default.
                if (string.IsNullOrEmpty(m_masterFilename))
                {
                    return WaterMarkMasterFilename;
                }
               
                return m_masterFilename;
            }
            set
            {
                m_masterFilename = value;
                RaisePropertyChanged(() => MasterFilename);
            }
        }

        public string WaterMarkMasterFilename
        {
            get { return "SoftwareAlgorithmMasterFile.OQ"; }
        }

        public string SelectedFolder
        {
            get
            {
                return m_selectedFolder;
            }
            set
            {
                m_selectedFolder = value;
                RaisePropertyChanged(() => SelectedFolder);
            }
        }

        public ICommand SelectFolderCommand { get; private set; }
        public Func<string> OpenBrowseFolderDialog { get; set; }

        #endregion Public Properties

        #region Private Method
        private void InitializeCommands()
        {
            SelectFolderCommand = new RelayCommand((n) =>
            {
                // Without an assigned dialog delegate the command does nothing.
                if (OpenBrowseFolderDialog == null)
                    return;

                var selectedPath = OpenBrowseFolderDialog();
                // A cancelled or empty dialog result leaves the previously selected folder
                // unchanged.
                if (string.IsNullOrEmpty(selectedPath))
                    return;

                SelectedFolder = selectedPath;
            });
        }
        #endregion Private Method
    }
}
