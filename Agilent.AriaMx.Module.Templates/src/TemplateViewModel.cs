/*
 * Holds one experiment template's display state for binding: two selection flags that both start
 * true, a thermal profile, a plate model and the template's file information. Each settable
 * property raises a change notification only when the new value differs; lists and objects are
 * compared by reference, so changing a list in place raises nothing. The read-only text and date
 * properties pass straight through to FileInfo, so FileInfo must be set before any of them is
 * read, or they throw NullReferenceException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Microsoft.Practices.Prism.ViewModel;

namespace Agilent.AriaMx.Module.Templates
{
    public class TemplateViewModel : NotificationObject
    {
        bool m_isPlateSelected = true;
        bool m_isThermalProfileSelected = true;
        List<double> m_thermalProfile;
        TemplatePlateModel m_plateModel;
        ExperimentFileInfo m_fileInfo;

        public TemplateViewModel()
        {
        }

        public bool IsThermalProfileSelected
        {
            get { return m_isThermalProfileSelected; }
            set
            {
                if (value == m_isThermalProfileSelected)
                {
                    return;
                }
                m_isThermalProfileSelected = value;
                RaisePropertyChanged(() => IsThermalProfileSelected);
            }
        }

        public bool IsPlateSelected
        {
            get { return m_isPlateSelected; }
            set
            {
                if (value == m_isPlateSelected)
                {
                    return;
                }
                m_isPlateSelected = value;
                RaisePropertyChanged(() => IsPlateSelected);
            }
        }

        public List<double> ThermalProfile
        {
            get { return m_thermalProfile; }
            set
            {
                if (value == m_thermalProfile)
                {
                    return;
                }
                m_thermalProfile = value;
                RaisePropertyChanged(() => ThermalProfile);
            }
        }

        public TemplatePlateModel TemplatePlateModel
        {
            get { return m_plateModel; }
            set
            {
                if (value == m_plateModel)
                {
                    return;
                }
                m_plateModel = value;
                RaisePropertyChanged(() => TemplatePlateModel);
            }
        }

        public ExperimentFileInfo FileInfo
        {
            get { return m_fileInfo; }
            set
            {
                if (value == m_fileInfo)
                {
                    return;
                }

                m_fileInfo = value;

                RaisePropertyChanged(() => FileInfo);
            }
        }

        public string FullPath { get { return FileInfo.FullPath; } }

        public string ExperimentType { get { return FileInfo.ExperimentType; } }

        public string ExperimentSubtype { get { return FileInfo.ExperimentSubtype; } }

        /// <summary>
        /// Writing Filename changes the shared FileInfo object itself and raises no notification
        /// from this view model.
        /// </summary>
        public string Filename { get { return FileInfo.Filename; } set { FileInfo.Filename = value; } }

        public System.DateTime Date { get { return FileInfo.Date; } }

        public string User { get { return FileInfo.User; } }

        /// <summary>
        /// A new collection is built on every read, so bindings only see a fresh list when they
        /// read the property again.
        /// </summary>
        public ObservableCollection<IWellType> DisplayWellTypes
        {
            get
            {
                // With no plate model yet, an empty collection is returned rather than null, so
                // bound lists simply show nothing.
                if (m_plateModel == null)
                    return new ObservableCollection<IWellType>();

                // Distinct uses the default equality of IWellType, so a well type used by many
                // wells appears once, in first-seen order.
                return new ObservableCollection<IWellType>(m_plateModel.WellTypes.Distinct());
            }
        }
    }
}
