/*
 * Maintains the plot pages of one report or export section, identified by Key, ResultsModule and
 * PageType. Refresh only requests plot data by publishing GetPlotsReportDataEvent. Pages change in
 * UpdatePlotsPages when a matching ReportPlotDataAvailableEvent arrives. There each plot is
 * matched to a page by ResultDataKey, a new page is made for an unknown key, and images are copied
 * into bitmaps before the source images are disposed. Pages whose key is missing from the data are
 * cleaned up and removed. An analysis mode change for this page type sets a flag that empties all
 * pages at the start of the next update, and m_isFirstTime marks the first request since the
 * current plate-run model was set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Module.Reports.CustomControls;
using Agilent.AriaMx.Module.Reports.ViewModels;
using Agilent.AriaMx.Infrastructure;
using Microsoft.Practices.Prism.Events;
using Agilent.AriaMx.Localization;
using System.ComponentModel.Composition;
using Agilent.AriaMx.Infrastructure.ReportServices;
using Agilent.AriaMx.Module.Reports.Events;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Module.Analysis.Events;

namespace Agilent.AriaMx.Module.Reports.MEA
{
  [Export]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class PlotsPagesViewModel : MultiplePagesViewModelBase
  {
    private SubscriptionToken m_reportSectionLoadedSection = null;
    private SubscriptionToken m_exportDataSectionLoadedEvent = null;
    private SubscriptionToken m_reportPlotDataAvailableEventToken = null;
    private SubscriptionToken m_analysisModeChangedEventToken = null;

    /// <summary>
    /// Set by an analysis mode change for this page type; the next UpdatePlotsPages reads it and
    /// resets it.
    /// </summary>
    private bool m_clearAllPages = false;

    /// <summary>
    /// Sent with each data request; true until the first update completes, and again after a new
    /// plate-run model is set.
    /// </summary>
    private bool m_isFirstTime = true;

    [ImportingConstructor]
    public PlotsPagesViewModel(IEventAggregator eventAggregator, IExperimentService service, IExperimentsContainer container) : base(eventAggregator, service, container)
    {
      PageType = PageType.Data;
    }

    protected override void InitializeAggregateEvents()
    {
      base.InitializeAggregateEvents();

      m_analysisModeChangedEventToken = m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Subscribe((n) =>
      {
        // The event carries the changed Plots kind, and GetPageType maps it so only this page
        // type's pages are marked for clearing.
        var pageType = GetPageType(n.Value.Item1);
        if (pageType != this.PageType)
        {
          return;
        }
        m_clearAllPages = true;
      }, ThreadOption.UIThread, true, (n) =>
      {
        return n.Key == this.Key;
      });

      m_reportPlotDataAvailableEventToken = m_eventAggregator.GetEvent<ReportPlotDataAvailableEvent>().Subscribe((n) =>
      {
        UpdatePlotsPages(n);
      }, ThreadOption.UIThread, true, (n) =>
      {
        // Data is accepted only when key, results module and page type all match, so sections
        // sharing a key don't receive each other's plots.
        return n.Key == this.Key && n.ResultsModule == ResultsModule && n.PageType == PageType;
      });

      m_reportSectionLoadedSection = m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().
      Subscribe((n) =>
      {
        // One model type serves both report generation and export; each reacts only to its own
        // section-loaded event.
        if (ResultsModule == ResultsModule.ReportGeneration)
        {
          Refresh();
        }
      }, ThreadOption.UIThread, true, (n) =>
      {
        return n == Key;
      });

      m_exportDataSectionLoadedEvent = m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().
      Subscribe((n) =>
      {
        if (ResultsModule == ResultsModule.Export)
        {
          Refresh();
        }
      }, ThreadOption.UIThread, true, (n) =>
      {
        return n == Key;
      });
    }

    private void UpdatePlotsPages(AvailablePlotsData n)
    {
      if(ReportPages == null)
      {
        return;
      }

      // Wraps the update between UpdateResultPages publications, AddInUI false now and true at the
      // end.
      m_eventAggregator.GetEvent<UpdateResultPages>().Publish(new PageUpdateInfo() { Key = Key, PageType = PageType, ResultsModule = ResultsModule, AddInUI = false });

      // Clearing here rather than in the mode-change handler keeps the old pages until new data
      // arrives.
      if (m_clearAllPages)
      {
        ClreaAllResultsPages();
        m_clearAllPages = false;
      }
      var plots = n.PlotsReportDataList;

      foreach (var plot in plots)
      {
        // A page showing the same ResultDataKey is reused, so repeated updates refresh its images
        // instead of adding pages.
        ReportPage rp = ReportPages.Where((pg) => { return ((PlotsPageReportViewModel)pg.DataContext).ResultDataKey == plot.ResultDataKey; }).FirstOrDefault();
        if (rp == null)
        {
          // Report generation gets the page with full header settings; export gets the plain page.
          if (ResultsModule == ResultsModule.ReportGeneration)
          {            
            rp = GetPlotsReportPage();
          }
          else if (ResultsModule == ResultsModule.Export)
          {
            rp = GetPlotsExportPage();
          }
          PlotsPageReportViewModel vmTemp = (PlotsPageReportViewModel)rp.DataContext;

          // PlateIndex is copied only when it is below the model's plate count; otherwise the view
          // model keeps its own value.
          if (m_multiPlateRunScreenSetModel != null && m_multiPlateRunScreenSetModel.PlateCount > plot.PlateIndex)
          {
            vmTemp.PlateIndex = plot.PlateIndex;
          }

          vmTemp.PlotTitle = plot.Title;
          vmTemp.ResultDataKey = plot.ResultDataKey;
          vmTemp.PageType = PageType;
          rp.ItemName = LocalizationManager.GetLocalizedString(PageType.ToString());

          // Example: in multi-experiment mode, a plot with PlateIndex 0 gets an ItemName ending in
          // "(1)".
          if (IsMultipleExperimentsType)
          {
            rp.ItemName = string.Format("{0} ({1})", rp.ItemName, vmTemp.PlateIndex + 1);
          }
          ReportPages.Add(rp);
        }

        if (plot.PlotImage != null && plot.PlotImage.Image != null)
        {
          PlotsPageReportViewModel vm = (PlotsPageReportViewModel)rp.DataContext;
          // The source image is disposed and set to null right after conversion, so the same plot
          // data is not converted twice. The analysis text is updated only together with a new
          // image.
          vm.PlotImage = ImageHelper.GetBitmapImage(plot.PlotImage.Image);
          // Single-experiment pages are titled with the localized page type instead of the plot's
          // own title.
          vm.PlotTitle = IsMultipleExperimentsType == true ? plot.Title : LocalizationManager.GetLocalizedString(PageType.ToString());

          if (plot.PlotImage != null)
          {
            plot.PlotImage.Dispose();
            plot.PlotImage = null;
          }

          if (plot.AnalysisText != null)
          {
            vm.AnalysisSettingText = plot.AnalysisText.TextValue;
          }
        }

        // The legend uses the same convert-then-dispose steps, independent of the plot image.
        if (plot.LegendImage != null && plot.LegendImage.Image != null)
        {
          ((PlotsPageReportViewModel)rp.DataContext).LegendImage = ImageHelper.GetBitmapImage(plot.LegendImage.Image);
          if (plot.LegendImage != null)
          {
            plot.LegendImage.Dispose();
            plot.LegendImage = null;
          }
        }
      }

      // Runs only when page and plot counts differ. Pages whose ResultDataKey is absent from the
      // data are collected first and removed afterwards, so ReportPages is not modified while it
      // is being enumerated.
      if (ReportPages.Count != plots.Count)
      {
        List<ReportPage> toBeRemoved = new List<ReportPage>();
        foreach (var p in ReportPages)
        {
          PlotsPageReportViewModel viewModel = (PlotsPageReportViewModel)p.DataContext;
          if (plots.Any((plot) => { return plot.ResultDataKey == viewModel.ResultDataKey; }) == false)
          {
            toBeRemoved.Add(p);
          }
        }

        foreach (var page in toBeRemoved)
        {
          if (page.DataContext is ResultPageViewModelBase viewModel)
          {
            viewModel.Cleanup();
          }
          ReportPages.Remove(page);
        }
      }

      // When no plots remain, one report-style page is kept, whatever the results module.
      if (ReportPages.Count == 0)
      {
        ReportPages.Add(GetPlotsReportPage());
      }

      m_eventAggregator.GetEvent<UpdateResultPages>().Publish(new PageUpdateInfo() { Key = Key, PageType = PageType, ResultsModule = ResultsModule, AddInUI = true });
      // Later requests carry IsFirstTime false until a new model is set.
      m_isFirstTime = false;
    }

    private void ClreaAllResultsPages()
    {
      // Each page's view model gets Cleanup before the collection is emptied.
      foreach (var page in ReportPages)
      {
        if (page.DataContext is ResultPageViewModelBase viewModel)
        {
          viewModel.Cleanup();
        }
      }
      ReportPages.Clear();
    }

    /// <summary>
    /// Maps an analysis plot kind to its report page type; any kind not listed gives
    /// PageType.Invalid.
    /// </summary>
    private PageType GetPageType(Plots plots)
    {
      switch (plots)
      {
        case Plots.AmpPlots:
          return PageType.AmplificationPlots;

        case Plots.Melt_DifferencePlots:
          return PageType.MeltDifferentialPlots;

        case Plots.Melt_DerivativeCurve:
          return PageType.MeltRawDerivativePlots;

        case Plots.StandardCurve:
          return PageType.EndpointPlots;

        case Plots.RelativeQuantity:
          return PageType.RelativeQuantityPlots;

        case Plots.AlleleDetermination:
          return PageType.AllelePlots;

        case Plots.PopulationDistribution:
          return PageType.PopulationDistribution;

        default:
          return PageType.Invalid;
      }
    }

    protected override void UnsubscribeEventAggregatorEvents()
    {
      base.UnsubscribeEventAggregatorEvents();

      if (m_reportSectionLoadedSection != null)
      {
        m_eventAggregator.GetEvent<GenerateReportSectionLoadedEvent>().Unsubscribe(m_reportSectionLoadedSection);
        m_reportSectionLoadedSection = null;
      }

      if (m_exportDataSectionLoadedEvent != null)
      {
        m_eventAggregator.GetEvent<ExportDataSectionLoadedEvent>().Unsubscribe(m_exportDataSectionLoadedEvent);
        m_exportDataSectionLoadedEvent = null;
      }

      if (m_reportPlotDataAvailableEventToken != null)
      {
        m_eventAggregator.GetEvent<ReportPlotDataAvailableEvent>().Unsubscribe(m_reportPlotDataAvailableEventToken);
        m_reportPlotDataAvailableEventToken = null;
      }

      if (m_analysisModeChangedEventToken != null)
      {
        m_eventAggregator.GetEvent<AnalysisModeChangedEvent>().Unsubscribe(m_analysisModeChangedEventToken);
        m_analysisModeChangedEventToken = null;
      }

      // Unsubscribing also releases every page and its view model.
      ClreaAllResultsPages();
    }

    protected override void PostUpdateForNewMultiPlateRunScreenSetModel()
    {
      base.PostUpdateForNewMultiPlateRunScreenSetModel();
      // A new plate-run model makes the next data request a first-time one again.
      m_isFirstTime = true;
    }

    public override void Refresh()
    {
      // Sections not shown in the UI send no request.
      if (AddedInUI == false)
      {
        return;
      }
      // Only requests data; pages are rebuilt when a matching ReportPlotDataAvailableEvent
      // arrives.
      m_eventAggregator.GetEvent<GetPlotsReportDataEvent>().Publish(new PlotReportInfo() { Key = Key, IsFirstTime = m_isFirstTime, PageType = PageType, ResultsModule = ResultsModule });
    }

    private PlotsPageReportView GetPlotsReportPage()
    {
      var view = this.GetInstanceWithSameKey<PlotsPageReportView>(m_experimentService);
      view.ExperimentType = ExperimentType;
      view.ViewModel.PageType = PageType;

      view.IsFooterPageNumberVisible = IsFooterPageNumberVisible;
      view.IsTitleExperimentTypeVisible = IsTitleExperimentTypeVisible;
      view.IsTitleLabelExperimentNameVisible = IsTitleLabelExperimentNameVisible;
      view.IsTitleLabelRunTimeVisible = IsTitleLabelRunTimeVisible;
      // The database host header fields are filled only in compliance mode; otherwise the view
      // keeps its own values.
      if (ApplicationConfigurations.InComplianceMode)
      {
        view.IsTitleLabelDatabaseHostVisible = IsTitleLabelDatabaseHostVisible;
        view.TitleDatabaseHostHeader = TitleDatabaseHostHeader;
        view.DatabaseHost = DatabaseHost;
      }

      view.IsTitleLabelInstrumentNameVisible = IsTitleLabelInstrumentNameVisible; 
      view.TitleInstrumentNameHeader = TitleInstrumentNameHeader;
      view.IsTitleLabelInstrumentTypeVisible = IsTitleLabelInstrumentTypeVisible;
      view.TitleInstrumentTypeHeader = TitleInstrumentTypeHeader;
      view.TitleExperimentHeader = TitleExperimentHeader;
      view.IsAnalysisSettingsVisible = IsAnalysisSettingsVisible;
      view.TitleRunDateHeader = TitleRunDateHeader;
      view.ExperimentName = ExperimentName;
      view.RunDate = RunStartDate;
      view.InstrumentName = InstrumentName;
      view.InstrumentType = InstrumentType;

      view.ItemName = LocalizationManager.GetLocalizedString(this.PageType.ToString());
      return view;
    }

    private PlotsPageExportView GetPlotsExportPage()
    {
      // Export pages get only the page type and item name, with no header settings.
      var view = this.GetInstanceWithSameKey<PlotsPageExportView>(m_experimentService);
      view.ViewModel.PageType = PageType;
      view.ItemName = LocalizationManager.GetLocalizedString(this.PageType.ToString());
      return view;
    }
  }
}
