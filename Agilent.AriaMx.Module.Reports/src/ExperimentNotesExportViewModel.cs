/*
 * Builds the rows and column headers for an export page that lists experiment notes or project
 * notes, and hands them to the export pipeline when asked. Event-aggregator subscriptions, each
 * filtered by the view's Key, drive the flow. Note edits, filter changes and a new model set a
 * modified flag. A section-loaded event, or an edit while AddedInUI is set, rebuilds rows from the
 * experiment container. An export request packages the column headers and all or only the selected
 * rows into an ExportData that is published back. Subscriptions are made in
 * InitializeAggregateEvents and released in UnsubscribeEventAggregatorEvents, which Cleanup
 * reaches when cleaning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.ModelNew.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.Enum;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.Module.Reports.Models;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Util;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using Agilent.AriaMx.Module.Analysis.Events;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Reports
{
    #region Export

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ExperimentNotesExportViewModel : ResultPageViewModelBase
    {
        /// <summary>
        /// Scratch array for the carriage-return split of one notes string; it is only read inside
        /// AddExperimentNotes.
        /// </summary>
        string[] m_splittedExperimentNotes;
        SubscriptionToken m_exportData;
        SubscriptionToken m_exportDataSectionLoadedEventToken;
        SubscriptionToken m_textDataModifiedEventToken;
        /// <summary>
        /// Stays false until GetExperimentNotesData first builds rows, so the first load always
        /// builds even if RefreshSelectedListRow is false.
        /// </summary>
        bool m_firstInit;
        /// <summary>
        /// When true, the next GetExperimentNotesData clears and rebuilds the rows; that method
        /// sets it back to false.
        /// </summary>
        bool m_refreshSelectedList;
        private string m_itemName;
        private SubscriptionToken m_openEditDialogEventToken;
        private const string PATH_INDEX = "PathIndex";
        private const string PLATE_NAME = "PlateName";
        private const string NOTES = "Notes";
        private const string NOTES_DATE_TIME = "Date";
        /// <summary>
        /// Same text as NOTES_DATE_TIME: one is used as the localization key for the header, the
        /// other as the bound property name.
        /// </summary>
        private const string DATE = "Date";
        private ObservableCollection<ExperimentNotesData> m_experimentNotesCollection = new ObservableCollection<ExperimentNotesData>();
        private ObservableCollection<ExperimentNotesData> m_selectedExperimentNotesCollection = new ObservableCollection<ExperimentNotesData>();
        private ObservableCollection<ExperimentNotesData> m_selectedRearrangeExperimentNotesCollection = new ObservableCollection<ExperimentNotesData>();
        private ObservableCollection<IColumnHeaderDataItem> m_columnHeaderDataItems = new ObservableCollection<IColumnHeaderDataItem>();
        /// <summary>
        /// Starts true so the first section-loaded event builds the rows.
        /// </summary>
        bool m_isExperimentNotesModified = true;
        /// <summary>
        /// Default page; changing it through PageType rebuilds the column set.
        /// </summary>
        PageType m_pageType = PageType.ExperimentNotes;
        private SubscriptionToken m_exportSaveTypeChangedEventToken;         

        #region Constructor

        [ImportingConstructor]
        public ExperimentNotesExportViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container)
            : base(eventAggregator, service, container)
        {
            // Columns are built here from the base-class state at construction time and are built
            // again whenever PageType changes.
            ColumnHeaderDataItems = GetExperimentNotesColumns();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Raises no change notification; it only gates the rebuild in GetExperimentNotesData.
        /// </summary>
        public bool RefreshSelectedListRow
        {
            get
            {
                return m_refreshSelectedList;
            }
            set
            {
                if (m_refreshSelectedList == value)
                {
                    return;
                }
                m_refreshSelectedList = value;
            }
        }

        public string ItemName
        {
            get
            {
                return this.m_itemName;
            }
            set
            {
                if (this.m_itemName == value)
                {
                    return;
                }
                this.m_itemName = value;
                this.RaisePropertyChanged(() => this.ItemName);
            }
        }

        public Action RefreshSortedDataAction { get; set; }

        public Action EditAction { get; set; }

        /// <summary>
        /// Setting a new value replaces ColumnHeaderDataItems with a fresh set in which every
        /// column is visible, so earlier visibility choices are dropped.
        /// </summary>
        public PageType PageType
        {
            get
            {
                return this.m_pageType;
            }
            set
            {
                if (m_pageType == value)
                {
                    return;
                }
                m_pageType = value;
                ColumnHeaderDataItems = GetExperimentNotesColumns();
            }
        }

        /// <summary>
        /// When true, a matching note edit rebuilds rows at once instead of waiting for the next
        /// section-loaded event.
        /// </summary>
        public bool AddedInUI { get; set; }

        public ObservableCollection<ExperimentNotesData> ExperimentNotesCollection
        {
            get
            {
                return m_experimentNotesCollection;
            }
            set
            {
                if (value == m_experimentNotesCollection)
                {
                    return;
                }
                m_experimentNotesCollection = value;

                RaisePropertyChanged("ExperimentNotesCollection");
            }
        }
     
        /// <summary>
        /// Replacing the collection raises no change notification; GetExportDataAsObject reads it
        /// on each export.
        /// </summary>
        public ObservableCollection<ExperimentNotesData> SelectedExperimentNotesCollection
        {
            get
            {
                return m_selectedExperimentNotesCollection;
            }
            set
            {
                if (value == m_selectedExperimentNotesCollection)
                {
                    return;
                }
                m_selectedExperimentNotesCollection = value;
            }
        }

        public ObservableCollection<IColumnHeaderDataItem> ColumnHeaderDataItems
        {
            get
            {
                return m_columnHeaderDataItems;
            }           
            set
            {
                if (value == m_columnHeaderDataItems)
                {
                    return;
                }
                m_columnHeaderDataItems = value;

                RaisePropertyChanged("ColumnHeaderDataItems");
            }
        }

        public ExportSaveType SelectedExportOutputType { get; set; }

        #endregion
        
        #region EventAggregator Events

        protected override void InitializeAggregateEvents()
        {
            base.InitializeAggregateEvents();

            m_textDataModifiedEventToken = m_eventAggregator.GetEvent<TextDataModifiedEvent>().Subscribe((n) =>
            {
                // Only notes edits concern this page; other text pages publish the same event.
                if (n.Value != PageType.ExperimentNotes && n.Value != PageType.ProjectNotes)
                    return;
                
                // In multi-experiment mode only a ProjectNotes page is marked for rebuild,
                // whatever kind of notes was edited; an ExperimentNotes page in that mode is not
                // marked here.
                if (IsMultipleExperimentsType)
                {
                    if (PageType == PageType.ProjectNotes)
                    {
                        m_isExperimentNotesModified = true;
                        RefreshSelectedListRow = true;
                    }                   
                }
                else
                {
                    m_isExperimentNotesModified = true; // in SingleExperiment
                    RefreshSelectedListRow = true;
                }

                if (AddedInUI)
                {
                    GetExperimentNotesData();
                }
            },
            ThreadOption.UIThread, true, n => n.Key == Key);

            #region Export

            // Runs on the publisher thread, so the export data is ready by the time Publish
            // returns to the requester.
            m_exportData = m_eventAggregator.GetEvent<ExportDataEvent>().Subscribe((n) =>
            {
                if (RefreshSortedDataAction != null)
                {
                    // Lets the view run its sort hook before the rows are read for export.
                    RefreshSortedDataAction();
                }
                  
                GetExportDataAsObject();
            },
            ThreadOption.PublisherThread, true, n => n.Key == Key && n.Value == PageType);

            // The event payload is the key itself, unlike the key/value payloads of the other
            // events.
            m_exportDataSectionLoadedEventToken = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Subscribe((n) =>
            {
                if (m_isExperimentNotesModified)
                {
                    GetExperimentNotesData();
                }
             
            }, ThreadOption.UIThread, true, n => n == Key);
           
            // Mirrors the visible state of this page's columns into the page's stored column
            // settings after the edit dialog action runs, and reports only a real change.
            m_openEditDialogEventToken = m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Subscribe(n =>
              {
                  if (EditAction != null)
                  {
                      EditAction();

                      var pageData = n.Value.Value;
                      bool isColSettingChanged = false;

                      foreach (var updatedCol in ColumnHeaderDataItems)
                      {                      
                          // For LIMS output, the PathIndex (metadata) and PlateName (raw data)
                          // columns are left out of the stored settings.
                          if (SelectedExportOutputType == ExportSaveType.LIMS)
                          {
                              if (updatedCol.TypeOfField == ColumnFieldType.RawData ||
                                  updatedCol.TypeOfField == ColumnFieldType.ExperimnentMetadata)
                                  continue;
                          }

                          var colSettingToUpdate = pageData.ColumnConfigInfoCollection.Where(c => c.FieldType == updatedCol.TypeOfField).FirstOrDefault();
                          // A setting is written when none exists yet for the field type or when
                          // its checked state differs from the column's visibility. For example, a
                          // hidden Notes column with a stored IsChecked of true is set to false
                          // and marks the settings as changed.
                          if (colSettingToUpdate == null || colSettingToUpdate.IsChecked != updatedCol.IsVisible)
                          {
                              if (colSettingToUpdate == null)
                              {
                                  colSettingToUpdate = new ColumnConfigInfo();
                                  colSettingToUpdate.ColumnIndex = updatedCol.Index;
                                  colSettingToUpdate.FieldType = updatedCol.TypeOfField;
                                  pageData.ColumnConfigInfoCollection.Add(colSettingToUpdate);
                              }
                              colSettingToUpdate.IsChecked = updatedCol.IsVisible;

                              isColSettingChanged = true;
                          }
                      }

                      if (isColSettingChanged)
                      {
                          // Called once after the loop, not per column, so listeners see one
                          // change for the whole dialog result.
                          n.Value.Value.OnColumnSettingChanged();
                      }
                  }
              }, ThreadOption.UIThread, true, n => (n.Key == Key && n.Value.Key == ResultsModule.Export && n.Value.Value.PageType == PageType));

            m_exportSaveTypeChangedEventToken = m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Subscribe((n) =>
            {
                // Raising the change for ColumnHeaderDataItems makes bindings read the columns
                // again under the new output type.
                SelectedExportOutputType = n.Value;

                RaisePropertyChanged("ColumnHeaderDataItems");
            },
              ThreadOption.UIThread, true, n => n.Key == Key);

            #endregion
        }

        protected override void UnsubscribeEventAggregatorEvents()
        {
            base.UnsubscribeEventAggregatorEvents();

            // Without an aggregator there are no tokens to release; the filter handler is also
            // left attached in that case.
            if (m_eventAggregator == null)
                return;

            UnsubscribeEvents();

            // Each token is nulled after use so a repeat call skips it.
            if (m_exportData != null)
            {
                m_eventAggregator.GetEvent<ExportDataEvent>().Unsubscribe(m_exportData);
                m_exportData = null;
            }

            if (m_exportDataSectionLoadedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportDataSectionLoadedEventToken);
                m_exportDataSectionLoadedEventToken = null;
            }

            if (m_textDataModifiedEventToken != null)
            {
                m_eventAggregator.GetEvent<TextDataModifiedEvent>().Unsubscribe(m_textDataModifiedEventToken);
                m_textDataModifiedEventToken = null;
            }

            if (m_openEditDialogEventToken != null)
            {
                m_eventAggregator.GetEvent<OutputColumnSettingDialogEvent>().Unsubscribe(m_openEditDialogEventToken);
                m_openEditDialogEventToken = null;
            }

            if (m_exportSaveTypeChangedEventToken != null)
            {
                m_eventAggregator.GetEvent<ExportSaveTypeChangedEvent>().Unsubscribe(m_exportSaveTypeChangedEventToken);
                m_exportSaveTypeChangedEventToken = null;
            }              
        }

        protected override void PreUpdateForNewMultiPlateRunScreenSetModel()
        {
            base.PreUpdateForNewMultiPlateRunScreenSetModel();

            // Detaches the filter handler from the outgoing model before the base replaces it.
            UnsubscribeEvents();
        }

        protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
        {
            // Detaching first keeps the handler from being attached twice when the same model
            // comes back.
            UnsubscribeEvents();

            if (IsMultipleExperimentsType && m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
            }

            // The rows of a new model are rebuilt on the next load, as after a note edit.
            m_isExperimentNotesModified = true;
            RefreshSelectedListRow = true;
        }

        protected override void Cleanup(bool isCleaning)
        {
            Logger.LogToTemp(string.Format("ExportOutputViewModel::Cleanup  m_isCleaned: {0}\r\n", IsCleaned));

            // Releases subscriptions only once and only when called for an explicit cleanup; the
            // base always runs.
            if (!IsCleaned)
            {
                if (isCleaning)
                {
                    UnsubscribeEventAggregatorEvents();

                    UnsubscribeEvents();
                }
            }

            base.Cleanup(isCleaning);
        }

        #endregion

        #region Helper Methods
      
        /// <summary>
        /// Only marks the rows stale. GetExperimentNotesData rebuilds on the first load or when
        /// RefreshSelectedListRow is also set.
        /// </summary>
        private void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            m_isExperimentNotesModified = true;
        }

        private void UnsubscribeEvents()
        {
            if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
            {
                m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
            }
        }
        /// <summary>
        /// Gives four columns (PathIndex, PlateName, Date, Notes, indices 0 to 3) for experiment
        /// notes in multi-experiment mode, otherwise two (Date, Notes, indices 0 and 1).
        /// PropertyField values match the ExperimentNotesData property names that
        /// AddExperimentNotes fills.
        /// </summary>
        private ObservableCollection<IColumnHeaderDataItem> GetExperimentNotesColumns()
        {
           
            ObservableCollection<IColumnHeaderDataItem> tempColumns = new ObservableCollection<IColumnHeaderDataItem>();

            if (IsMultipleExperimentsType && PageType==PageType.ExperimentNotes)
            {
                tempColumns.Add(new ColumnOption
                {
                    Name = LocalizationManager.GetLocalizedString(PATH_INDEX),
                    PropertyField = PATH_INDEX,
                    ShowByDefault = true,
                    TypeOfField = ColumnFieldType.ExperimnentMetadata
                });

                tempColumns.Add(new ColumnOption
                {
                    Name = LocalizationManager.GetLocalizedString(PLATE_NAME),
                    PropertyField = PLATE_NAME,
                    ShowByDefault = true,
                    TypeOfField = ColumnFieldType.RawData
                });
            }

            tempColumns.Add(new ColumnOption
            {
                Name = LocalizationManager.GetLocalizedString(NOTES_DATE_TIME),
                PropertyField = DATE,
                ShowByDefault = true,
                TypeOfField = ColumnFieldType.NotesDateTime
            });

            tempColumns.Add(new ColumnOption
            {
                Name = LocalizationManager.GetLocalizedString(NOTES),
                PropertyField = NOTES,
                ShowByDefault = true,
                TypeOfField = ColumnFieldType.Notes
            });

            // Indices follow insertion order, so Date is 0 or 2 depending on whether the path and
            // plate columns were added.
            int index = 0;
            foreach (var item in tempColumns)
            {
                item.IsVisible = true;
                item.Index = index++;
            }

            return tempColumns;
        }

        #region Get Experiment Notes Data

        /// <summary>
        /// Rebuilds the rows from the experiment found under Key. It does nothing unless the
        /// modified flag is set, and it builds only on the first call or when
        /// RefreshSelectedListRow is set. A ProjectNotes page in multi-experiment mode gets the
        /// rows of the model's own note. Every other page gets the rows of each plate the filter
        /// does not exclude.
        /// </summary>
        public void GetExperimentNotesData()
        {
          
            if (!m_isExperimentNotesModified)
                return;

            // Rows are cleared before the model lookup, so a key with no experiment leaves the
            // list empty.
            if (ExperimentNotesCollection != null && ExperimentNotesCollection.Count>0 && RefreshSelectedListRow)
            {          
                    ExperimentNotesCollection.Clear(); // as it is refreshed
            }
            
            // Also replaces the shared base-class model field that the filter subscription and
            // other base members read.
            m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;

            if (m_multiPlateRunScreenSetModel == null)
            {
                return;
            }

            if (!m_firstInit || RefreshSelectedListRow)
            {
                RefreshSelectedListRow = false;
                m_firstInit = true;

                if (IsMultipleExperimentsType && PageType == PageType.ProjectNotes)
                {
                    // Project notes belong to no plate, so they use path index 1 and an empty
                    // plate name.
                    AddExperimentNotes(1, string.Empty, m_multiPlateRunScreenSetModel.Note);
                }
                else
                {
                    int count = 0;

                    for (int i = 0; i < m_multiPlateRunScreenSetModel.PlateCount; i++)
                    {
                        // The counter advances for every plate, filtered or not, so PathIndex is
                        // the 1-based position of the plate in the model. For example, with plate
                        // 2 filtered out, plate 3 still gets index 3.
                        count++;

                        if (!m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ExperimentFilter.Contains(m_multiPlateRunScreenSetModel[i].Name))
                        {
                            var singlePlateRunScreenSetModel = m_multiPlateRunScreenSetModel[i];
                            AddExperimentNotes(count, singlePlateRunScreenSetModel.Name, singlePlateRunScreenSetModel.Note);
                        }
                    }
                }                
                // Raised even though the collection instance is unchanged, so bindings refresh.
                RaisePropertyChanged(()=>ExperimentNotesCollection);                
            }
          
        }
       
        /// <summary>
        /// Turns one notes string into rows, each made of a date and the text that follows it. The
        /// trimmed text is split on carriage returns, and each part that parses as an en-US date
        /// starts a new row. For "1/2/2020 10:00 AM\rfirst\r1/3/2020 9:00 AM\rsecond" it adds two
        /// rows with Notes "first\t" and "second\t". Text with no parseable date adds no row. Empty
        /// or blank text adds one row whose Date and Notes both hold the localized no-notes
        /// message.
        /// </summary>
        private void AddExperimentNotes(int index, string plateName, string experimentNotes)
        {
            ExperimentNotesData data = new ExperimentNotesData();
            StringBuilder experimentNotesFinal = new StringBuilder();
            StringBuilder dateNote = new StringBuilder();
            DateTime datetime = new DateTime();

            if (experimentNotes != null && experimentNotes.Trim().Length > 0)
            {
                string experimentNotesTrim = experimentNotes.Trim();
                m_splittedExperimentNotes = experimentNotesTrim.Split('\r');

                if (m_splittedExperimentNotes != null && m_splittedExperimentNotes.Length > 0)
                {
                    for (int j = 0; j < m_splittedExperimentNotes.Length; j++)
                    {                    
                        // A row is closed only once it has both a date and text. Consecutive date
                        // parts therefore join into one Date string, and text before the first
                        // date joins the text after it.
                        if (experimentNotesFinal.Length > 0 && dateNote.Length>0)
                        {
                            bool isDate = DateTime.TryParse(m_splittedExperimentNotes[j].ToString(), LocalizationManager.EnUSCulture, System.Globalization.DateTimeStyles.None, out datetime);
                            if (isDate || j == m_splittedExperimentNotes.Length - 1)
                            {
                                //Incase last experiment notes does not have time attach, still attach that to notes
                                if (j == m_splittedExperimentNotes.Length - 1 && !isDate)
                                {                                    
                                    experimentNotesFinal.Append(m_splittedExperimentNotes[j].ToString());
                                }
                                data.Notes = experimentNotesFinal.ToString();
                                data.Date = dateNote.ToString();
                                data.PathIndex = index;
                                data.PlateName = plateName;

                                ExperimentNotesCollection.Add(data);

                                experimentNotesFinal.Length = 0;
                                dateNote.Length = 0;
                            }
                        }
                        // A new data object is started only between rows, so the object being
                        // filled is not replaced halfway.
                        if (dateNote.Length == 0)
                        {
                            data = new ExperimentNotesData();
                        }

                        if (DateTime.TryParse(m_splittedExperimentNotes[j].ToString(), LocalizationManager.EnUSCulture, System.Globalization.DateTimeStyles.None, out datetime))
                        {
                            // Converting date time to EnUS format
                            dateNote.Append(datetime.ToString(LocalizationManager.EnUSCulture));
                        }                       
                        else
                        {
                            // Each text part gets a trailing tab, which separates the lines of a
                            // multi-line note in one cell.
                            experimentNotesFinal.Append(m_splittedExperimentNotes[j].ToString() + "\t");
                        }
                    }
                }

                // Closes the row still open after the last part, which is how a note whose last
                // part is text usually ends.
                if (experimentNotesFinal.Length > 0 && dateNote.Length > 0)
                {
                    data.Notes = experimentNotesFinal.ToString();
                    data.Date = dateNote.ToString();
                    data.PathIndex = index;
                    data.PlateName = plateName;

                    ExperimentNotesCollection.Add(data);

                    experimentNotesFinal.Length = 0;
                    dateNote.Length = 0;
                }
            }
            else
            {
                data = new ExperimentNotesData();

                data.Date = PageType == PageType.ExperimentNotes ? LocalizationManager.NoExperimentNotesMessage : LocalizationManager.NoProjectNotesMessage;
                data.Notes = PageType == PageType.ExperimentNotes ? LocalizationManager.NoExperimentNotesMessage : LocalizationManager.NoProjectNotesMessage;

                data.PathIndex = index;
                data.PlateName = plateName;

                ExperimentNotesCollection.Add(data);
            }
        }

        /// <summary>
        /// Packages the columns and rows into an ExportData and publishes it with Key on
        /// ExportDataAvailableEvent. Any exception is logged and swallowed, so nothing is published
        /// for that request.
        /// </summary>
        private void GetExportDataAsObject()
        {
            try
            {
                ExportData exportData = new ExportData();

                exportData.ColumnHeaderDataCollection = ColumnHeaderDataItems;

                if (SelectedExperimentNotesCollection.Count != 0)
                {
                    // The same rearranged collection instance is handed out on every export with a
                    // selection and is cleared at the start of the next one.
                    m_selectedRearrangeExperimentNotesCollection.Clear();

                    // The outer loop runs over all rows, so the selected rows keep the on-screen
                    // collection order rather than the order of selection.
                    foreach (ExperimentNotesData experimentNotesData in ExperimentNotesCollection)
                    {
                        foreach (ExperimentNotesData selectedExperimentNotesData in SelectedExperimentNotesCollection)
                        {
                            if (experimentNotesData == selectedExperimentNotesData)
                            {                               
                                m_selectedRearrangeExperimentNotesCollection.Add(experimentNotesData);
                            }
                        }
                    }
                    exportData.ExperimentNotesDataRowCollection = m_selectedRearrangeExperimentNotesCollection;
                }
                else
                {
                    exportData.ExperimentNotesDataRowCollection = ExperimentNotesCollection;
                }

                exportData.PageType = PageType;
                // Title is "<selected experiment name> - <localized page type>".
                exportData.Title = string.Format("{0} - {1}", m_experimentService.SelectedExperimentName, LocalizationManager.GetLocalizedString(exportData.PageType.ToString()));
           
                m_eventAggregator.GetEvent<ExportDataAvailableEvent>().Publish(new KeyValuePair<string, ExportData>(Key, exportData));
            }

            catch (Exception ex)
            {
                Logger.LogToTemp(string.Format("\r\nMessage: {0} \r\n StackTrace: {1} \r\n", ex.Message, ex.StackTrace.ToString()));
            }

        }

        /// <summary>
        /// Applies stored settings to the columns. An empty list restores each column's
        /// ShowByDefault, which is true for every column built here. Otherwise each setting sets
        /// the visibility of the column with the same field type. Settings with no matching column
        /// are ignored, and columns without a setting keep their current visibility.
        /// </summary>
        public void UpdateExportDataColumnSetting(ObservableCollection<ColumnConfigInfo> colSettingItems)
        {
            if (colSettingItems.Count <= 0)
            {               
                foreach (var colDataSetting in ColumnHeaderDataItems)
                {
                    colDataSetting.IsVisible = colDataSetting.ShowByDefault;
                }
            }
            else
            {
                foreach (var colOp in colSettingItems)
                {
                    IColumnHeaderDataItem colDataSettingItem = ColumnHeaderDataItems.Where(c => c.TypeOfField == colOp.FieldType).FirstOrDefault();
                    if (colDataSettingItem != null)
                    {
                        colDataSettingItem.IsVisible = colOp.IsChecked;
                    }
                }
            }

            // Visibility is changed on the existing items, so the collection change is raised by
            // hand to make bindings re-read it.
            RaisePropertyChanged("ColumnHeaderDataItems");
        }

        #endregion
        #endregion
    }
    #endregion
}
