/*
 * Builds notes pages for a report section: one page per unfiltered plate for experiment notes, or
 * a single project-notes page, all read from the MultiPlateRunScreenSetModel found by Key. Text
 * edits, filter changes and a new plate-run model only set the m_isModified flag, and Refresh
 * rebuilds pages only while that flag is set. Refresh wraps the rebuild between two
 * UpdateResultPages publications, AddInUI false before and true after. It clears the flag only
 * when a model was found. New pages come from GetExpermentNotesReportPage, which copies the header
 * settings and may attach the edit command that publishes OpenEditDialogEvent.
 */
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.Report;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Module.Reports.Events;
using Microsoft.Practices.Prism.Events;
using System.ComponentModel.Composition;
using System.Collections.Generic;

namespace Agilent.AriaMx.Module.Reports.MEA
{
  /// <summary>
  /// Page model for notes pages: one page per unfiltered plate for ExperimentNotes, or a single page for
  /// ProjectNotes.
  /// </summary>
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class ExperimentNotesPagesViewModel : MultiplePagesViewModelBase
  {
    /// <summary>
    /// Token for releasing the TextDataModifiedEvent handler; set to null once released.
    /// </summary>
    private SubscriptionToken m_textDataModifiedEventToken = null;
    private SubscriptionToken m_reportSectionLoadedSection = null;
    /// <summary>
    /// Starts true so the first Refresh always builds pages.
    /// </summary>
    private bool m_isModified = true;

    [ImportingConstructor]
    public ExperimentNotesPagesViewModel(IEventAggregator eventAggregator,
        IExperimentService service, IExperimentsContainer container)
        : base(eventAggregator, service, container)
    {
      // The ProjectNotes branches apply only when PageType is changed after construction.
      PageType = PageType.ExperimentNotes;
    }

    protected override void InitializeAggregateEvents()
    {
      base.InitializeAggregateEvents();

      m_textDataModifiedEventToken = m_eventAggregator.GetEvent<TextDataModifiedEvent>().
      Subscribe((n) =>
      {
        // Only edits to notes pages matter; text changes on other page types are ignored.
        if (!(n.Value == PageType.ExperimentNotes || n.Value == PageType.ProjectNotes))
        {
          return;
        }

        // In multi-experiment mode, per-plate experiment notes ignore text edits, while project
        // notes still react.
        if (PageType == PageType.ExperimentNotes && IsMultipleExperimentsType == true)
        {
          return;
        }

        // Pages not yet shown in the UI are only marked dirty and get rebuilt on their next
        // Refresh.
        if (AddedInUI)
        {
          m_isModified = true;
          Refresh();
        }
        else
        {
          m_isModified = true;
        }
      }, ThreadOption.UIThread, true, (n) =>
      {
        // Only events for this model's Key reach the handler.
        return n.Key == Key;
      });

      m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().
      Subscribe((n) =>
      {
        // A loaded section triggers a rebuild only for pages already in the UI, and Refresh still
        // returns early unless the flag is set.
        if(AddedInUI == false)
        {
          return;
        }
        Refresh();
      }, ThreadOption.UIThread, true, (n) =>
      {
        return n == Key;
      });
    }

    protected override void UnsubscribeEventAggregatorEvents()
    {
      base.UnsubscribeEventAggregatorEvents();

      // Detaches the FilterChanged handler so the filter model no longer references this instance.
      UnsubscribeEvents();

      if (m_reportSectionLoadedSection != null)
      {
        m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
        // Setting tokens to null makes a second call do nothing.
        m_reportSectionLoadedSection = null;
      }

      if (m_textDataModifiedEventToken != null)
      {
        m_eventAggregator.GetEvent<TextDataModifiedEvent>().Unsubscribe(m_textDataModifiedEventToken);
        m_textDataModifiedEventToken = null;
      }

      EditCommand = null;
    }

    protected override void InitializeCommands()
    {
      base.InitializeCommands();
      // The edit command is only built for single-experiment layouts; it sends Key with
      // ResultsModule and PageType in OpenEditDialogEvent.
      if (IsMultipleExperimentsType == false)
      {
        EditCommand = new RelayCommand((param) =>
    {
      m_eventAggregator.GetEvent<OpenEditDialogEvent>().Publish(new KeyValuePair<string, KeyValuePair<ResultsModule, PageType>>(Key, new KeyValuePair<ResultsModule, PageType>(ResultsModule, PageType)));
    });
      }
    }

    protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
    {
      // Removing the handler before adding it keeps it attached at most once to the same filter
      // model when this runs repeatedly.
      UnsubscribeEvents();
      // Only multi-experiment layouts track filter changes, since filtered plates get no notes
      // page.
      if(IsMultipleExperimentsType == true && m_multiPlateRunScreenSetModel != null)
      {
        if(m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
        {
          m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged += FilterModel_FilterChanged;
        }
      }
      m_isModified = true;
    }

    private void FilterModel_FilterChanged(object sender, FilterChangedEventArgs e)
    {
      // Only marks dirty; pages change on the next Refresh.
      m_isModified = true;
    }

    private void UnsubscribeEvents()
    {
      if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.AnalysisModel != null && m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel != null)
      {
        m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.FilterChanged -= FilterModel_FilterChanged;
      }
    }

    public override void Refresh()
    {
      if (m_isModified == false)
      {
        return;
      }

      // Announces the rebuild before pages change; the AddInUI true message follows after
      // trimming.
      m_eventAggregator.GetEvent<UpdateResultPages>().Publish(new PageUpdateInfo() { Key = Key, PageType = PageType, ResultsModule = ResultsModule, AddInUI = false });

      if (PageType == PageType.ExperimentNotes)
      {
        AddExperimentNotes();
      }
      else if(PageType == PageType.ProjectNotes)
      {
        AddProjectNotes();
      }

      // With no model found, the flag stays set, so the next Refresh tries again.
      if (m_multiPlateRunScreenSetModel != null)
      {
        // Removes trailing pages beyond the unfiltered plate count and calls Cleanup on each.
        // Example: PlateCount 4 with one plate in ExperimentFilter leaves at most 3 pages.
        while (ReportPages.Count > m_multiPlateRunScreenSetModel.PlateCount - m_multiPlateRunScreenSetModel.AnalysisModel.FilterModel.ExperimentFilter.Count )
        {
          var lastPage = (ExperimentNotesReportView)ReportPages[ReportPages.Count - 1];
          lastPage.ViewModel.Cleanup();
          ReportPages.Remove(lastPage);
        }

        // Keeps at least one page, even when every plate is filtered.
        if (ReportPages.Count == 0)
        {
          ReportPages.Add(GetExpermentNotesReportPage());
        }

        m_eventAggregator.GetEvent<UpdateResultPages>().Publish(new PageUpdateInfo() { Key = Key, PageType = PageType, ResultsModule = ResultsModule, AddInUI = true });
        m_isModified = false;
      }
    }

    private void AddProjectNotes()
    {
      // Project notes come from the model's own Note, not from any plate.
      m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;
      if (m_multiPlateRunScreenSetModel == null)
      {
        return;
      }

      // The single page is created on the first call and reused afterwards.
      if (ReportPages.Count <= 0)
      {
        ReportPages.Add(GetExpermentNotesReportPage());
      }
      var view = (ExperimentNotesReportView)ReportPages[0];
      {
        view.ViewModel.ExperimentNotes = m_multiPlateRunScreenSetModel.Note;
        view.ViewModel.Title = LocalizationManager.GetLocalizedString(PageType.ToString());
        view.ItemName = LocalizationManager.GetLocalizedString(PageType.ToString());
      }
    }

    private void AddExperimentNotes()
    {
      m_multiPlateRunScreenSetModel = m_experimentContainer.GetExperiment(Key) as MultiPlateRunScreenSetModel;

      // plateNo counts every plate, so titles keep each plate's original position, while pageIndex
      // counts only unfiltered plates. Example: with plate index 1 filtered, plate index 2 fills
      // page 1 and its title shows "3. " before its name.
      int plateNo = 0;
      int pageIndex = 0;
      if (m_multiPlateRunScreenSetModel != null)
      {
        for (int plateIndex = 0; plateIndex < m_multiPlateRunScreenSetModel.PlateCount; plateIndex++)
        {
          plateNo++;
          if (m_multiPlateRunScreenSetModel.IsPlateFiltered(plateIndex)) continue;
          if (ReportPages.Count <= plateIndex)
          {
            ReportPages.Add(GetExpermentNotesReportPage());
          }
          var view = (ExperimentNotesReportView)ReportPages[pageIndex++];
          view.ViewModel.ExperimentNotes = m_multiPlateRunScreenSetModel[plateIndex].Note;
          view.ItemName = LocalizationManager.GetLocalizedString(PageType.ToString());
          // Multi-experiment titles add the plate number and name in parentheses; otherwise the
          // title is only the localized page type.
          view.ViewModel.Title = IsMultipleExperimentsType == true ? string.Format("{0} ({1})", LocalizationManager.GetLocalizedString(PageType.ToString()), plateNo + ". " + m_multiPlateRunScreenSetModel[plateIndex].Name) : LocalizationManager.GetLocalizedString(PageType.ToString());
        }
      }
    }

    private ExperimentNotesReportView GetExpermentNotesReportPage()
    {
      // The new view shares this model's Key; header visibility, experiment name and run date are
      // copied from here.
      var view = this.GetInstanceWithSameKey<ExperimentNotesReportView>(m_experimentService);
      view.ExperimentType = ExperimentType;

      view.IsFooterPageNumberVisible = IsFooterPageNumberVisible;
      view.IsTitleExperimentTypeVisible = IsTitleExperimentTypeVisible;
      view.IsTitleLabelExperimentNameVisible = IsTitleLabelExperimentNameVisible;
      view.IsTitleLabelRunTimeVisible = IsTitleLabelRunTimeVisible;
      view.ViewModel.ExperimentName = ExperimentName;
      view.ViewModel.RunStartDateTime = RunStartDate;
      view.ViewModel.PageType = PageType;
      view.ItemName = LocalizationManager.GetLocalizedString(this.PageType.ToString());
      // Project notes and single-experiment pages get the edit command; per-plate notes in
      // multi-experiment mode do not.
      if (IsMultipleExperimentsType == false || PageType == PageType.ProjectNotes)
      {
        view.ViewModel.EditCommand = EditCommand;
      }
      return view;
    }
  }
}
