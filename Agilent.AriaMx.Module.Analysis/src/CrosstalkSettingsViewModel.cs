/*
 * Backs the crosstalk correction dialog. Setting MultiPlateRunScreenSetModel runs Initialize.
 * Initialize reads the selected plate's correction table, which maps a filter set name to a map of
 * other filter set names and percentages. It wraps each inner entry in an editable presenter,
 * listens for Percentage edits to enable Apply, and builds the four commands. Apply and OK copy
 * changed percentages back into that table, audit each change and recompute threshold and standard
 * curve results. Reset restores configured defaults in the editable list only. PlateIndex must be
 * set before the model, and Key and AuditTrailService before any changed value is applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.Infrastructure.AuditTrailServices;
using Microsoft.Practices.Prism.ViewModel;


namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// NonShared creation gives each import its own instance, so every dialog gets a fresh view
    /// model.
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(
        System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [System.ComponentModel.Composition.Export]
    public class CrosstalkSettingsViewModel : NotificationObject, ICleanable
    {
        private MultiPlateRunScreenSetModel m_multiPlateRunScreenSetModel;
        

        /// <summary>
        /// Holds one element per outer key of the correction table, each with one presenter per
        /// inner entry.
        /// </summary>
        private ObservableCollection<CrosstalkCorrectionElementData> m_opticElements;
        private bool m_isMEA;
        /// <summary>
        /// Stays false until a Percentage edit arrives, and is reset after each apply.
        /// </summary>
        private bool m_isApplyButtonEnabled = false;

        /// <summary>
        /// Read from the plate's analysis criteria in Initialize. ApplySetting writes edited
        /// percentages into its dictionary and sets IsChanged.
        /// </summary>
        private CrosstalkCorrectionData m_crosstalkSettings;

        #region Public members
        public MultiPlateRunScreenSetModel MultiPlateRunScreenSetModel
        {
            get { return m_multiPlateRunScreenSetModel; }

            // Each assignment rebuilds the lists and commands through Initialize, so PlateIndex
            // must already name the plate to edit. A null value throws when Initialize indexes it.
            set
            {
                m_multiPlateRunScreenSetModel = value;
                RaisePropertyChanged(() => MultiPlateRunScreenSetModel);
                Initialize();
            }
        }

        public ObservableCollection<CrosstalkCorrectionElementData> OpticElements
        {
            get { return m_opticElements; }
            set
            {
                if (m_opticElements == value)
                    return;
                m_opticElements = value;
                RaisePropertyChanged(() => OpticElements);
            }
        }
        public Dictionary<string, double> CrosstalkSetElements { get; set; }
        public int PlateIndex { get; set; }


        /// <summary>
        /// These are assigned only in Initialize and raise no change notification, so they stay
        /// null until MultiPlateRunScreenSetModel is set.
        /// </summary>
        public ICommand ResetDefaultCommand { get; private set; }
        public ICommand ApplyCommand { get; private set; }
        public ICommand OkCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public bool IsMEA
        {
            get { return m_isMEA; }
            set
            {
                m_isMEA = value;
                RaisePropertyChanged(() => IsMEA);
            }
        }
        /// <summary>
        /// Set by the hosting window. CloseDialog invokes it only when it is present.
        /// </summary>
        public Action CloseDialogAction { get; set; }

        public bool IsApplyButtonEnabled
        {
            get
            {
                return m_isApplyButtonEnabled;
            }

            set
            {
                // Only a real change raises PropertyChanged.
                if (m_isApplyButtonEnabled == value)
                    return;

                m_isApplyButtonEnabled = value;

                RaisePropertyChanged(()=>IsApplyButtonEnabled);
            }

        }

        public IAuditTrailService AuditTrailService { get; set; }
        /// <summary>
        /// Names the experiment auditor that WriteAuditTrailLog writes to.
        /// </summary>
        public string Key { get; set; }
        #endregion 

        private void Initialize()
        {
            // Empties the collection the view was bound to before it is replaced below.
            if(OpticElements!=null && OpticElements.Count()>0)
                OpticElements.Clear();

            // This writes the field directly, so no change notification is raised for the Apply
            // button here.
            m_isApplyButtonEnabled = false;

            // PlateIndex selects which plate's correction data is edited.
            m_crosstalkSettings = m_multiPlateRunScreenSetModel[PlateIndex].AnalysisScreenModel.AnalysisCriteria.CrosstalkCorrectionData;

            IList<CrosstalkCorrectionElementData> temElements = new List<CrosstalkCorrectionElementData>();

            m_opticElements = new ObservableCollection<CrosstalkCorrectionElementData>();
            CrosstalkCorrectionElementData crosstalkElement;
            // For example, an outer key F1 with inner entries {F2: 2.5, F3: 0.1} becomes one
            // element named F1 that holds two presenters, each also given its outer key F1.
            foreach (KeyValuePair<string, Dictionary<string, double>> pair in m_crosstalkSettings.CrosstalkCorrectionInfoDictionary)
            {
                crosstalkElement = new CrosstalkCorrectionElementData();
                crosstalkElement.FilterSetName = pair.Key;
                foreach (KeyValuePair<string, double> sonPair in pair.Value)
                {
                    crosstalkElement.CrosstalkList.Add(new CrosstalkCorrectionDataPresenter(sonPair, pair.Key));
                }
                foreach (var n in crosstalkElement.CrosstalkList)
                {
                    // Each presenter's PropertyChanged feeds CrosstalkDataChanged.
                    // UnsubscribePropertyChangedEvent removes these handlers.
                    n.PropertyChanged += new PropertyChangedEventHandler(CrosstalkDataChanged);
                }
              
                temElements.Add(crosstalkElement);
            }

            // Assigning through the property raises the OpticElements change, so the view binds to
            // the new list.
            OpticElements = new ObservableCollection<CrosstalkCorrectionElementData>(temElements);


            // The command parameter's text is the filter set name passed to ResetDefault.
            ResetDefaultCommand = new RelayCommand(delegate(object n)
            {
                ResetDefault(n.ToString());
            });

            ApplyCommand = new RelayCommand(delegate(object n)
            {
                ApplySetting();
            });
            // OK applies and then closes. Cancel closes without writing, so edits stay only in the
            // presenters.
            OkCommand = new RelayCommand(delegate(object n)
            {
                ApplySetting();
                CloseDialog();
            });
            CancelCommand = new RelayCommand(delegate(object n)
            {
                CloseDialog();
            });
        }

        /// <summary>
        /// Writes back each presenter percentage that differs from the stored value and logs the
        /// old and new values first. Outer or inner keys missing from the dictionary are skipped,
        /// never added.
        /// </summary>
        private void ApplySetting()
        {


            string filterSetName = string.Empty;
            for (int i = 0; i < OpticElements.Count; i++)
            {
                filterSetName = OpticElements[i].FilterSetName;
                if (m_crosstalkSettings.CrosstalkCorrectionInfoDictionary.ContainsKey(filterSetName))
                {
                    var currentDictionary = m_crosstalkSettings.CrosstalkCorrectionInfoDictionary[filterSetName];
                    for (int j = 0; j < OpticElements[i].CrosstalkList.Count; j++)
                    {
                        var _crosstalkCorrectionDataPresenter = OpticElements[i].CrosstalkList[j];
                        // Values are compared exactly. For example, stored 2.5 and edited 3 logs
                        // "2.5" to "3" and stores 3, while equal values are neither logged nor
                        // written.
                        if (currentDictionary.ContainsKey(_crosstalkCorrectionDataPresenter.FiltersetName) && currentDictionary[_crosstalkCorrectionDataPresenter.FiltersetName] != _crosstalkCorrectionDataPresenter.Percentage)
                        {
                            WriteAuditTrailLog(AuditTrailStringBuilder.Compose(AuditComponent.Analysis, AuditPropertyType.CrosstalkCorrection, OpticElements[i].FilterSetName, _crosstalkCorrectionDataPresenter.FiltersetName, currentDictionary[_crosstalkCorrectionDataPresenter.FiltersetName].ToString(), _crosstalkCorrectionDataPresenter.Percentage.ToString()));  
                            currentDictionary[_crosstalkCorrectionDataPresenter.FiltersetName] = _crosstalkCorrectionDataPresenter.Percentage;
                        }
                    }
                }
            }



            // Apply stays off until the next Percentage edit.
            IsApplyButtonEnabled = false;

            // Recomputes threshold and standard curve results, when they exist, so they use the
            // new correction values.
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null &&
                m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults != null)
            {
                var analysisResults = m_multiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                if (analysisResults.ContainsKey(AnalysisResultType.ThresholdAnalysisResult))
                {
                    analysisResults[AnalysisResultType.ThresholdAnalysisResult].ComputeAnalysisResult();
                }
                if (analysisResults.ContainsKey(AnalysisResultType.StandardCurveAnalysisResult))
                {
                    analysisResults[AnalysisResultType.StandardCurveAnalysisResult].ComputeAnalysisResult();
                }
            }
            
            // Marks the data changed after every apply, even one that changed no value.
            if(!m_crosstalkSettings.IsChanged)
                m_crosstalkSettings.IsChanged = true;
        }

        /// <summary>
        /// Detaches the presenter handlers, then lets the host window close.
        /// </summary>
        private void CloseDialog()
        {
            CleanUp();
            if (CloseDialogAction != null)
                CloseDialogAction();
        }

        /// <summary>
        /// Finds the configured filter set whose display name equals filterName. It copies that
        /// set's default percentages into the matching presenters of the element with the same
        /// name. An unknown name changes nothing.
        /// </summary>
        private void ResetDefault(string filterName)
        {
            //This method only handles UI, and will not apply the setting.
            List<FilterSetInfo> confitFilterSets = DyeConfiguration.AriaMxDyeConfiguration.Filtersets.ToList();

            IList<CrosstalkCorrectionInfo> crosstalkCorrectionInfoList = null;

            string emFilterName;
            for (int i = 0; i < confitFilterSets.Count; i++)
            {
                emFilterName = confitFilterSets[i].DisplayFilterName;
                if (filterName== emFilterName)
                {
                    crosstalkCorrectionInfoList = confitFilterSets[i].CrosstalkCorrectionInfoList;
                    break;
                }
            }

            if (crosstalkCorrectionInfoList == null) return;

            for (int i = 0; i < OpticElements.Count; i++)
            {
                if (OpticElements[i].FilterSetName == filterName)
                {
                    CrosstalkCorrectionInfo cross;
                    for (int j = 0; j < OpticElements[i].CrosstalkList.Count; j++)
                    {
                        // SingleOrDefault throws if the configuration lists the same inner filter
                        // set twice. A filter set missing from the configuration leaves that
                        // presenter's value as it is.
                        cross = crosstalkCorrectionInfoList.SingleOrDefault(n => n.FiltersetName == OpticElements[i].CrosstalkList[j].FiltersetName);
                        if (cross != null)
                            OpticElements[i].CrosstalkList[j].Percentage = cross.Percentage;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Removal with a new delegate works because delegates to the same method and target
        /// compare equal.
        /// </summary>
        private void UnsubscribePropertyChangedEvent()
        {
            for (int i = 0; i < OpticElements.Count; i++)
			{       
            for (int j = 0; j < OpticElements[i].CrosstalkList.Count;j++)
			    {
                    OpticElements[i].CrosstalkList[j].PropertyChanged -= new PropertyChangedEventHandler(CrosstalkDataChanged);
			    }           
            }
        }

        /// <summary>
        /// Writes only when an auditor is registered for Key; otherwise the change goes unlogged.
        /// </summary>
        private void WriteAuditTrailLog(string log)
        {
            if (!AuditTrailService.ExperimentAuditorExists(Key))
                return;

            AuditTrailService.GetExperimentAuditor(Key).Write(log);
        }

        private void CrosstalkDataChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only Percentage changes enable Apply, and the field check skips repeated
            // notifications.
            if(!m_isApplyButtonEnabled && e.PropertyName == "Percentage")
               IsApplyButtonEnabled=true;
        }

        #region ICleanupable implementation
        /// <summary>
        /// Called on both close paths. It only detaches handlers and does not revert edits.
        /// </summary>
        public void CleanUp()
        {
            UnsubscribePropertyChangedEvent();
        }
        #endregion
    }
}
