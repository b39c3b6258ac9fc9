/*
 * Shows one of six injected plot-settings views in a content area and keeps a resize adorner
 * attached to the panel's border. The view-model setter wires three callbacks: one fixes the
 * width, one applies a max width and re-attaches the adorner, and one swaps the settings content.
 * Visibility changes add or remove the same adorner through the same steps. When MEF has set every
 * import, OnImportsSatisfied picks a first settings view from the first plate's protocol type and
 * from which analysis results exist, so the view model and all settings imports must already be
 * set by then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using ModelNewPlots = Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots;
using System.Windows.Documents;
using Agilent.AriaMx.Module.Analysis.PlotSetting;

namespace Agilent.AriaMx.Module.Analysis.Views
{
    [Agilent.AriaMx.Infrastructure.ViewExport(RegionName = "PlotViewConfigurationPanelRegion")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class PlotsViewConfigurationPanel : UserControl, System.ComponentModel.Composition.IPartImportsSatisfiedNotification
    {
        #region Fields

        /// <summary>
        /// Adorner layer found by the last lookup; the hidden branch of OnPropertyChanged removes
        /// the adorner through this cached layer.
        /// </summary>
        AdornerLayer adornerLayer;
        /// <summary>
        /// Created on first need and reused afterward, so every attach and detach works on the same
        /// adorner instance.
        /// </summary>
        RightPanelAdornerResize m_resizeAdorner;
        /// <summary>
        /// Canvas position of the border read just before attaching the adorner; NaN means the
        /// attached property was never set.
        /// </summary>
        double m_originalLeft;
        double m_originalTop;

        // Directly imported plot settings
        AmpPlotSetting m_ampPlotSettings;
        /// <summary>
        /// Set only through the write-only import properties below; SetPlotSettingsContent puts one
        /// of these into the content control.
        /// </summary>
        MeltCurveSettings m_rawDerivativeCurveSettings;
        DifferencePlotSettings m_differentPlotSettings;
        StandardCurveSettings m_standardCurveSettings;
        RelativeQuantityPlotSettings m_relativeQuantityPlotsSettings;
        AlleleDeterminationPlotSettings m_alleleDeterminationSettings;

        #endregion Fields

        #region Constructors (1)
        public PlotsViewConfigurationPanel()
        {
            // Builds the XAML tree, including the border and content control that the view-model
            // callbacks use.
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties
        [Import]
        public IEventAggregator EventAggregator { get; set; }

        [Import]
        public PlotsViewConfigurationViewModel ViewModel
        {
            // Returns null when DataContext is anything other than this view-model type, which
            // OnImportsSatisfied tests for.
            get { return DataContext as PlotsViewConfigurationViewModel; }
            set
            {
                // The setter dereferences value right after this, so it needs a non-null view
                // model.
                DataContext = value;
                // The isExpanded argument is not read; the width becomes 280 in every case.
                value.UpdateBorderWidth = new Action<bool>(isExpanded =>
                {
                    plotsViewConfigurationPanelBorder.Width = 280.0;
                });
                // Widths of zero or less are ignored, leaving the max width, the adorner and the
                // position unchanged.
                value.UpdatePropertiesBorderMaxWidth = new Action<double>(maxWidth =>
                {
                    if (maxWidth > 0.0)
                    {
                        plotsViewConfigurationPanelBorder.MaxWidth = maxWidth;
                        m_originalLeft = Canvas.GetLeft(plotsViewConfigurationPanelBorder);
                        m_originalTop = Canvas.GetTop(plotsViewConfigurationPanelBorder);

                        if (m_resizeAdorner == null)
                            m_resizeAdorner = new RightPanelAdornerResize(plotsViewConfigurationPanelBorder);

                        // GetAdornerLayer gives null when no adorner layer is found above the
                        // border, such as before it is in a visual tree; the adorner is then not
                        // attached.
                        adornerLayer = AdornerLayer.GetAdornerLayer(plotsViewConfigurationPanelBorder);
                        if (adornerLayer != null)
                        {
                            // Removing first keeps the same adorner from being added to the layer
                            // twice when this runs again.
                            adornerLayer.Remove(m_resizeAdorner);
                            // A NaN position means Canvas.Left was never set, so it is given an
                            // explicit 0 before the adorner is added.
                            if (double.IsNaN(m_originalLeft))
                                plotsViewConfigurationPanelBorder.SetValue(Canvas.LeftProperty, 0.0);
                            if (double.IsNaN(m_originalTop))
                                plotsViewConfigurationPanelBorder.SetValue(Canvas.TopProperty, 0.0);

                            adornerLayer.Add(m_resizeAdorner);
                        }
                    }
                });
                // Lets the view model switch the shown settings view by plot type.
                value.UpdatePlots = new Action<ModelNewPlots>(plotType =>
                {
                    SetPlotSettingsContent(plotType);
                });
            }
        }

        /// <summary>
        /// Write-only import; MEF stores the settings view in its field and nothing reads it back
        /// through the property.
        /// </summary>
        [Import]
        public AmpPlotSetting AmpPlot { set { m_ampPlotSettings = value; } }

        [Import]
        public MeltCurveSettings RawDerivativeCurveSettings { set { m_rawDerivativeCurveSettings = value; } }

        [Import]
        public DifferencePlotSettings DifferencePlotSettings { set { m_differentPlotSettings = value; } }

        [Import]
        public StandardCurveSettings StandardCurveSettings { set { m_standardCurveSettings = value; } }

        [Import]
        public RelativeQuantityPlotSettings RelativeQuantityPlotSettings { set { m_relativeQuantityPlotsSettings = value; } }

        [Import]
        public AlleleDeterminationPlotSettings AlleleDeterminationPlotSettings { set { m_alleleDeterminationSettings = value; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// UIElement.IsVisible is a dependency property, so becoming shown or hidden arrives here;
        /// showing repeats the adorner steps of the max-width callback without changing the max
        /// width.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Matched by property name, so only the IsVisible change does anything here.
            if (e.Property.Name.Equals("IsVisible"))
            {
                var bIsVisible = (bool)e.NewValue;
                if (bIsVisible)
                {
                    m_originalLeft = Canvas.GetLeft(plotsViewConfigurationPanelBorder);
                    m_originalTop = Canvas.GetTop(plotsViewConfigurationPanelBorder);

                    if (m_resizeAdorner == null)
                        m_resizeAdorner = new RightPanelAdornerResize(plotsViewConfigurationPanelBorder);

                    adornerLayer = AdornerLayer.GetAdornerLayer(plotsViewConfigurationPanelBorder);
                    if (adornerLayer != null)
                    {
                        if (m_resizeAdorner != null)
                            adornerLayer.Remove(m_resizeAdorner);
                        if (double.IsNaN(m_originalLeft))
                            plotsViewConfigurationPanelBorder.SetValue(Canvas.LeftProperty, 0.0);
                        if (double.IsNaN(m_originalTop))
                            plotsViewConfigurationPanelBorder.SetValue(Canvas.TopProperty, 0.0);

                        adornerLayer.Add(m_resizeAdorner);
                    }
                }
                else
                {
                    // Uses the layer cached when last shown; if no layer was ever found, nothing
                    // is removed.
                    if (adornerLayer != null && m_resizeAdorner != null)
                        adornerLayer.Remove(m_resizeAdorner);
                }
            }
        }

        /// <summary>
        /// MEF calls this once all imports on this part are set; with no plates, no initial content
        /// is chosen.
        /// </summary>
        public void OnImportsSatisfied()
        {
            if (ViewModel != null && ViewModel.MultiPlateRunScreenSetModel != null && ViewModel.MultiPlateRunScreenSetModel.PlateCount > 0)
            {
                // Only the first plate's protocol decides the first settings view.
                InitializePlotAvailability(ViewModel.MultiPlateRunScreenSetModel[0].CurrentProtocolType);
            }
        }

        private void SetPlotSettingsContent(ModelNewPlots plot)
        {
            // The view model updates its visibility state first, then the matching settings view
            // is placed in the content control.
            ViewModel.SetPlotsSettingVisibility(plot);
            switch (plot)
            {
                case ModelNewPlots.AmpPlots:
                    plotsConfigurationContentControl.Content = m_ampPlotSettings;
                    break;
                case ModelNewPlots.StandardCurve:
                    plotsConfigurationContentControl.Content = m_standardCurveSettings;
                    break;
                case ModelNewPlots.Melt_DerivativeCurve:
                    plotsConfigurationContentControl.Content = m_rawDerivativeCurveSettings;
                    break;
                case ModelNewPlots.Melt_DifferencePlots:
                    plotsConfigurationContentControl.Content = m_differentPlotSettings;
                    break;
                case ModelNewPlots.RelativeQuantity:
                    plotsConfigurationContentControl.Content = m_relativeQuantityPlotsSettings;
                    break;
                case ModelNewPlots.AlleleDetermination:
                    plotsConfigurationContentControl.Content = m_alleleDeterminationSettings;
                    break;
                default:
                    // Any plot value not listed leaves the panel empty.
                    plotsConfigurationContentControl.Content = null;
                    break;
            }
        }

        /// <summary>
        /// Works in two stages: the protocol decides which plot kinds apply, then each applicable
        /// kind counts only if its analysis result key is present, and a fixed priority picks one.
        /// </summary>
        private void InitializePlotAvailability(Agilent.AriaMx.Configuration.ProtocolType protocolType)
        {
            // Protocols not named in the switch keep these defaults: amplification, raw curve and
            // standard curve apply.
            bool bAmplification = true;
            bool bEndpoint = false;
            bool bRawCurve = true;
            bool bMeltCurve = false;
            bool bQuantification = false;
            bool bEndpointGenotyping = false;
            bool bStandardCurve = true;

            switch (protocolType)
            {
                case Agilent.AriaMx.Configuration.ProtocolType.QPCRFluorescentProbe:
                case Agilent.AriaMx.Configuration.ProtocolType.AbsoluteQuantification:
                    bStandardCurve = true;
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.ComparativeQuantitation:
                    bStandardCurve = false;
                    bQuantification = true;
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscrimination:
                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationRealTime:
                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationPlateRead:
                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationAndQuantitation:
                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationAndQuantitationFAM:
                    bEndpointGenotyping = true;
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.HRM:
                    bStandardCurve = false;
                    // The melt curve applies to HRM only when the first plate's thermal profile
                    // holds an HRM segment.
                    if (ViewModel.MultiPlateRunScreenSetModel != null &&
                        ViewModel.MultiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
                    {
                        bMeltCurve = true;
                    }
                    else
                    {
                        bMeltCurve = false;
                    }
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationFluorescenceProbe:
                case Agilent.AriaMx.Configuration.ProtocolType.Allele_Fluorescent_Probe:
                    bStandardCurve = false;
                    bRawCurve = false;
                    bEndpointGenotyping = true;
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.QuantitativePCR_Quick:
                    bStandardCurve = true;
                    bRawCurve = false;
                    bEndpoint = true;
                    break;

                case Agilent.AriaMx.Configuration.ProtocolType.HRMCalibrationPlate:
                    bAmplification = false;
                    bStandardCurve = false;
                    break;
            }

            // This check runs after the switch, so an original protocol of
            // AlleleDiscriminationGenotyping with an HRM segment enables the melt curve whatever
            // the current protocol is.
            if (ViewModel.MultiPlateRunScreenSetModel[0].OriginalProtocolType == Agilent.AriaMx.Configuration.ProtocolType.AlleleDiscriminationGenotyping &&
                ViewModel.MultiPlateRunScreenSetModel[0].ThermalProfileSetupScreenModel.HasHRMSegmentInThermalProfile())
            {
                bMeltCurve = true;
            }

            bool bAmplificationResult = false;
            bool bMeltCurveResult = false;
            bool bStandardCurveResult = false;
            bool bRawCurveResult = false;
            bool bQuantificationResult = false;
            bool bEndpointGenotypingResult = false;
            // Without an analysis model or plate analysis, every result flag stays false and no
            // settings view is chosen.
            if (ViewModel.MultiPlateRunScreenSetModel != null && ViewModel.MultiPlateRunScreenSetModel.AnalysisModel != null && ViewModel.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis != null)
            {
                var analysisResults = ViewModel.MultiPlateRunScreenSetModel.AnalysisModel.PlateAnalysis.AnalysisResults;
                bAmplificationResult = bAmplification ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.WellAnalysisResult) : false;
                bMeltCurveResult = bMeltCurve ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.MeltCurveAnalysisResult) : false;
                bStandardCurveResult = bStandardCurve ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.StandardCurveAnalysisResult) : false;
                // The raw curve is tested against the melt-curve result key too, so when both raw
                // and melt curves apply they are true together and the derivative curve wins by
                // priority.
                bRawCurveResult = bRawCurve ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.MeltCurveAnalysisResult) : false;
                bQuantificationResult = bQuantification ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.WellAnalysisResult) : false;
                bEndpointGenotypingResult = bEndpointGenotyping ? analysisResults.ContainsKey(Agilent.AriaMx.Model.Analysis.AnalysisResultType.WellAnalysisResult) : false;
            }

            // For HRM or allele-discrimination protocols, a present well result with endpoint
            // genotyping enabled shows amplification settings and skips the priority chain.
            if (ViewModel.MultiPlateRunScreenSetModel[0] != null)
            {
                if ((ViewModel.MultiPlateRunScreenSetModel[0].CurrentProtocolType == Agilent.AriaMx.Configuration.ProtocolType.HRM ||
                     AlleleDeterminationPlotViewModel.IsAlleleDiscrimination(ViewModel.MultiPlateRunScreenSetModel[0].CurrentProtocolType)))
                {
                    if (bEndpointGenotypingResult)
                    {
                        SetPlotSettingsContent(ModelNewPlots.AmpPlots);
                        return;
                    }
                }
            }

            // Priority: standard curve, derivative curve, difference plots, relative quantity,
            // amplification, allele determination. For example, AbsoluteQuantification with
            // standard-curve and well results gives the standard curve; ComparativeQuantitation
            // with well and melt results gives the derivative curve, because raw curve stays true
            // by default.
            if (bStandardCurveResult)
            {
                SetPlotSettingsContent(ModelNewPlots.StandardCurve);
            }
            else if (bRawCurveResult)
            {
                SetPlotSettingsContent(ModelNewPlots.Melt_DerivativeCurve);
            }
            else if (bMeltCurveResult)
            {
                SetPlotSettingsContent(ModelNewPlots.Melt_DifferencePlots);
            }
            else if (bQuantificationResult)
            {
                SetPlotSettingsContent(ModelNewPlots.RelativeQuantity);
            }
            else if (bAmplificationResult)
            {
                SetPlotSettingsContent(ModelNewPlots.AmpPlots);
            }
            else if (bEndpointGenotypingResult)
            {
                SetPlotSettingsContent(ModelNewPlots.AlleleDetermination);
            }
        }

        #endregion Methods
    }
}
