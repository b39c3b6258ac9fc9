/*
 * Presents one analysis result row as properties. The row is identified by plate, well and path
 * index, mode and fluorescence term. Each property re-declares a ResultDataRowItem member with new
 * so that column metadata can be attached: a report column type, a display title with order number
 * and width, the protocol types that include or exclude the column, and the plots that show it by
 * default. This class keeps no state of its own. Its constructor forwards every argument to the
 * base, and each getter reads the matching base member, except PlateIndex and DeltaDeltaCt.
 */
using System.Windows;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Localization;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.ChartSetting;
using Agilent.AriaMx.ModelNew.PlateRun;
using System;

namespace Agilent.AriaMx.Module.Analysis
{
  /// <summary>
  /// Members hide the base members rather than override them. Code that holds a row as a
  /// ResultDataRowItem therefore reaches the base members, not these getters or their attributes.
  /// The Display order numbers fall into bands: 0 to 7 identify the row, 11 to 15 and 21 to 27 hold
  /// fluorescence readings, 31 to 34 threshold, baseline and Cq, 41 to 43 p-value and calls, 51 to
  /// 53 quantity, 61 to 75 curve-fit and Cq averages, 81 to 91 relative quantification, and 101 to
  /// 110 melt settings, Tm values and HRM calls.
  /// </summary>
  public class AnalysisResultDataRowItem : ResultDataRowItem
  {
    /// <summary>
    /// Construction adds nothing: all seven arguments go to the base unchanged and in the same
    /// order, so whatever the base does with the indices, mode, term and baseline error flag
    /// applies here as is.
    /// </summary>
    public AnalysisResultDataRowItem(
      MultiPlateRunScreenSetModel model,
      int plateIndex,
      int wellIndex,
      int pathIndex,
      AnalysisMode mode,
      AnalysisTerm fluorescenceType,
      bool isBaselineCorrectionError
      ) :
    base(
      model,
      plateIndex,
      wellIndex,
      pathIndex,
      mode,
      fluorescenceType,
      isBaselineCorrectionError
      )
    {
    }

    #region Overrides

    /// <summary>
    /// Order 0, titled No. It is one of eight columns, with PlateName, Replicate, Well, WellType,
    /// Target and Tm1, that are shown by default on all seven plots the file names: Endpoint,
    /// AmpPlots, Melt_DerivativeCurve, HRM, DeltaRnVsPosition, HRMMaxStackSingleWell and
    /// FCPropagation.
    /// </summary>
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    [Display("No", 0, ShowByDefault = true, Width = 40)]
    [ShowByDefault(Plots.FCPropagation)]
    [ReportColumnType(ColumnFieldType.Index)]
    public new int PlateIndex
    {
      get
      {
        // Adds one to the base value, so a base value of 0 reads as 1 and 3 reads as 4. Only this
        // hiding member adds the one; reading PlateIndex through a ResultDataRowItem reference
        // gives the base value.
        return base.PlateIndex + 1;
      }
    }

    /// <summary>
    /// Order 1 with width 100; the name is forwarded from the base with no formatting here.
    /// </summary>
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ReportColumnType(ColumnFieldType.StringMappedParameter)]
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [Display("Name", 1, ShowByDefault = true, Width = 100D)]
    public new string PlateName
    {
      get
      {
        return base.PlateName;
      }
    }

    /// <summary>
    /// Has a report column type but no Display attribute, so it carries no title, order or width
    /// here. Unlike PlateIndex, the base index comes back with no one added.
    /// </summary>
    [ReportColumnType(ColumnFieldType.VerySimpleString)]
    public new int WellIndex
    {
      get
      {
        return base.WellIndex;
      }
    }

    /// <summary>
    /// Also untitled. It shares the Index report type with PlateIndex, yet it returns the base
    /// value without the shift PlateIndex applies.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Index)]
    public new int PathIndex
    {
      get
      {
        return base.PathIndex;
      }
    }

    /// <summary>
    /// Marked IncludeAll instead of listing protocol types, so no IncludeOnly or Exclude attribute
    /// narrows it. Its Display order is 1 and its default visibility is set both in Display and on
    /// the seven plots.
    /// </summary>
    [ShowByDefault(Plots.Endpoint)]
    [ReportColumnType(ColumnFieldType.Replicate)]
    [IncludeAll]
    [Display("Replicate", 1, ShowByDefault = true, Width = 100D)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    public new int Replicate
    {
      get
      {
        return base.Replicate;
      }
    }

    /// <summary>
    /// Order 2, width 70. Like Replicate and WellType, it is IncludeAll and visible by default
    /// everywhere the file lists.
    /// </summary>
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    [ReportColumnType(ColumnFieldType.WellIndex)]
    [IncludeAll]
    [Display("Well", 2, ShowByDefault = true, Width = 70D)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    public new string Well
    {
      get
      {
        return base.Well;
      }
    }

    /// <summary>
    /// Order 3. It forwards the base well type string with no mapping here.
    /// </summary>
    [ReportColumnType(ColumnFieldType.WellType)]
    [IncludeAll]
    [Display("Well Type", 3, ShowByDefault = true, Width = 100D)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    public new string WellType
    {
      get
      {
        return base.WellType;
      }
    }

    /// <summary>
    /// Limited to five protocol types: QualitativeMelt, SampleQuantitation, HRMScreening,
    /// SampleInWellEnd and ComparativeQuantitation. Unlike the identity columns around it, it has
    /// no ShowByDefault, neither in Display nor for any plot.
    /// </summary>
    [ReportColumnType(ColumnFieldType.TaggedString)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    [IncludeOnly(ProtocolType.SampleQuantitation)]
    [IncludeOnly(ProtocolType.HRMScreening)]
    [Display("Sample Name", 4, Width = 100)]
    [IncludeOnly(ProtocolType.SampleInWellEnd)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    public new string SampleName
    {
      get
      {
        return base.SampleName;
      }
    }

    /// <summary>
    /// Shown by default through Display, but named in no plot's ShowByDefault attribute, unlike
    /// Target next to it.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Dye)]
    [IncludeAll]
    [Display("Dye", 6, ShowByDefault = true, Width = 70D)]
    public new string Dye
    {
      get
      {
        return base.Dye;
      }
    }

    /// <summary>
    /// Order 7 ends the identity band; the value is the base target name unchanged.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Target)]
    [IncludeAll]
    [Display("Target", 7, ShowByDefault = true, Width = 70D)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    public new string Target
    {
      get
      {
        return base.Target;
      }
    }

    /// <summary>
    /// R Last
    /// </summary>
    [ReportColumnType(ColumnFieldType.NoSci2)]
    [IncludeOnly(ProtocolType.QualitativeEndPoint)]
    [IncludeOnly(ProtocolType.HRMCall)]
    [IncludeOnly(ProtocolType.HRMGenotypeSNP)]
    [IncludeOnly(ProtocolType.HRMGenotypeIndel)]
    [IncludeOnly(ProtocolType.EvaGreenHRMScreening)]
    [IncludeOnly(ProtocolType.EvaGreenHRMGenotyping)]
    [IncludeOnly(ProtocolType.EvaGreenHRMCall)]
    [IncludeOnly(ProtocolType.EndPointHeterozygosityAssay)]
    [IncludeOnly(ProtocolType.AlleleDiscrimination)]
    [IncludeOnly(ProtocolType.Presence_Absence)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.QuantitativePlateRead)]
    [IncludeOnly(ProtocolType.CopyNumberVariation)]
    [IncludeOnly(ProtocolType.MultiplexQuantitation)]
    [IncludeOnly(ProtocolType.MutationDetection)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("R Last", 11, Width = 80)]
    public new double RLast
    {
      get
      {
        // RLast lists fifteen IncludeOnly types and also excludes QualitativeMelt, which is not
        // among the fifteen. Threshold, BaselineStartCycle and BaselineEndCycle carry the same
        // fifteen types and the same exclusion.
        return base.RLast;
      }
    }

    /// <summary>
    /// ∆R Last
    /// </summary>
    [ReportColumnType(ColumnFieldType.dRLast)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("∆R Last", 12, Width = 80)]
    public new double dRLast
    {
      get
      {
        // This column, RnLast, dRnLast and RLastByRFirst carry only the QualitativeMelt exclusion,
        // with no IncludeOnly list. So they are not narrowed to RLast's fifteen types.
        return base.dRLast;
      }
    }

    [ReportColumnType(ColumnFieldType.RnLast)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("Rn Last", 13, Width = 80)]
    public new double RnLast
    {
      get
      {
        return base.RnLast;
      }
    }

    [ReportColumnType(ColumnFieldType.dRnLast)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("∆Rn Last", 14, Width = 80)]
    public new double dRnLast
    {
      get
      {
        return base.dRnLast;
      }
    }

    /// <summary>
    /// R Last/R First
    /// </summary>
    [ReportColumnType(ColumnFieldType.RLastByRFirst)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("RLast/RFirst", 15, Width = 100)]
    public new double RLastByRFirst
    {
      get
      {
        return base.RLastByRFirst;
      }
    }

    /// <summary>
    /// Starts the pre/post block, orders 21 to 27. Each of its seven columns, and PValues, is
    /// limited to QualitativeMelt alone, which is the one type the last-cycle columns above
    /// exclude.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RPre)]
    [Display("Rpre", 21, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RPre
    {
      get
      {
        return base.RPre;
      }
    }

    [ReportColumnType(ColumnFieldType.RPost)]
    [Display("Rpost", 22, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RPost
    {
      get
      {
        return base.RPost;
      }
    }

    [ReportColumnType(ColumnFieldType.RnPre)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    [Display("Rnpre", 23, Width = 80)]
    public new double RnPre
    {
      get
      {
        return base.RnPre;
      }
    }

    [ReportColumnType(ColumnFieldType.RnPost)]
    [Display("Rnpost", 24, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RnPost
    {
      get
      {
        return base.RnPost;
      }
    }

    /// <summary>
    /// The base difference is forwarded as is; it is not recomputed here from RPost and RPre, so
    /// all three columns show whatever the base holds.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RPostMinusRPre)]
    [Display("Rpost-Rpre", 25, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RPostMinusRPre
    {
      get
      {
        return base.RPostMinusRPre;
      }
    }

    [ReportColumnType(ColumnFieldType.RnPostMinusRnPre)]
    [Display("Rnpost-Rnpre", 26, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RnPostMinusRnPre
    {
      get
      {
        return base.RnPostMinusRnPre;
      }
    }

    /// <summary>
    /// The ratio comes straight from the base; nothing here guards against a zero RPre.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RPostByRPre)]
    [Display("Rpost/Rpre", 27, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double RPostByRPre
    {
      get
      {
        return base.RPostByRPre;
      }
    }

    /// <summary>
    /// The title holds a &lt;term&gt; token, as the Cq, p-value and call titles do.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Threshold)]
    [Display("Threshold (<term>)", 31, Width = 200)]
    [IncludeOnly(ProtocolType.QualitativeEndPoint)]
    [IncludeOnly(ProtocolType.HRMCall)]
    [IncludeOnly(ProtocolType.HRMGenotypeSNP)]
    [IncludeOnly(ProtocolType.HRMGenotypeIndel)]
    [IncludeOnly(ProtocolType.EvaGreenHRMScreening)]
    [IncludeOnly(ProtocolType.EvaGreenHRMGenotyping)]
    [IncludeOnly(ProtocolType.EvaGreenHRMCall)]
    [IncludeOnly(ProtocolType.EndPointHeterozygosityAssay)]
    [IncludeOnly(ProtocolType.AlleleDiscrimination)]
    [IncludeOnly(ProtocolType.Presence_Absence)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.QuantitativePlateRead)]
    [IncludeOnly(ProtocolType.CopyNumberVariation)]
    [IncludeOnly(ProtocolType.MultiplexQuantitation)]
    [IncludeOnly(ProtocolType.MutationDetection)]
    [Exclude(ProtocolType.QualitativeMelt)]
    public new double Threshold
    {
      get
      {
        return base.Threshold;
      }
    }

    /// <summary>
    /// Order 32, width 130, with the same fifteen included types as RLast.
    /// </summary>
    [ReportColumnType(ColumnFieldType.BaselineStartCycle)]
    [Display("Baseline Start Cycle", 32, Width = 130)]
    [IncludeOnly(ProtocolType.QualitativeEndPoint)]
    [IncludeOnly(ProtocolType.HRMCall)]
    [IncludeOnly(ProtocolType.HRMGenotypeSNP)]
    [IncludeOnly(ProtocolType.HRMGenotypeIndel)]
    [IncludeOnly(ProtocolType.EvaGreenHRMScreening)]
    [IncludeOnly(ProtocolType.EvaGreenHRMGenotyping)]
    [IncludeOnly(ProtocolType.EvaGreenHRMCall)]
    [IncludeOnly(ProtocolType.EndPointHeterozygosityAssay)]
    [IncludeOnly(ProtocolType.AlleleDiscrimination)]
    [IncludeOnly(ProtocolType.Presence_Absence)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.QuantitativePlateRead)]
    [IncludeOnly(ProtocolType.CopyNumberVariation)]
    [IncludeOnly(ProtocolType.MultiplexQuantitation)]
    [IncludeOnly(ProtocolType.MutationDetection)]
    [Exclude(ProtocolType.QualitativeMelt)]
    public new int BaselineStartCycle
    {
      get
      {
        return base.BaselineStartCycle;
      }
    }

    /// <summary>
    /// Pairs with BaselineStartCycle at order 33 and carries identical include and exclude
    /// attributes.
    /// </summary>
    [ReportColumnType(ColumnFieldType.BaselineEndCycle)]
    [Display("Baseline End Cycle", 33, Width = 130)]
    [IncludeOnly(ProtocolType.QualitativeEndPoint)]
    [IncludeOnly(ProtocolType.HRMCall)]
    [IncludeOnly(ProtocolType.HRMGenotypeSNP)]
    [IncludeOnly(ProtocolType.HRMGenotypeIndel)]
    [IncludeOnly(ProtocolType.EvaGreenHRMScreening)]
    [IncludeOnly(ProtocolType.EvaGreenHRMGenotyping)]
    [IncludeOnly(ProtocolType.EvaGreenHRMCall)]
    [IncludeOnly(ProtocolType.EndPointHeterozygosityAssay)]
    [IncludeOnly(ProtocolType.AlleleDiscrimination)]
    [IncludeOnly(ProtocolType.Presence_Absence)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.QuantitativePlateRead)]
    [IncludeOnly(ProtocolType.CopyNumberVariation)]
    [IncludeOnly(ProtocolType.MultiplexQuantitation)]
    [IncludeOnly(ProtocolType.MutationDetection)]
    [Exclude(ProtocolType.QualitativeMelt)]
    public new int BaselineEndCycle
    {
      get
      {
        return base.BaselineEndCycle;
      }
    }

    /// <summary>
    /// Carries both an Exclude for QualitativeMelt and a single IncludeOnly for
    /// GeneExpressionContinuous. It is shown by default on one plot only, Melt_DerivativeCurve.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Ct)]
    [Exclude(ProtocolType.QualitativeMelt)]
    [Display("Cq (<term>)", 34, Width = 80)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double Ct
    {
      get
      {
        return base.Ct;
      }
    }

    /// <summary>
    /// QualitativeMelt only. IncreaseValue and IsPValueComputable, which follow, sit beside it
    /// without titles.
    /// </summary>
    [ReportColumnType(ColumnFieldType.NoSci4)]
    [Display("p-value (<term>)", 41, Width = 80)]
    [IncludeOnly(ProtocolType.QualitativeMelt)]
    public new double PValues
    {
      get
      {
        return base.PValues;
      }
    }

    /// <summary>
    /// Has no Display attribute, like IsPValueComputable, Intercept and CtAvg. These four have only
    /// a VerySimpleString report type, so no title, order or width.
    /// </summary>
    [ReportColumnType(ColumnFieldType.VerySimpleString)]
    public new bool IncreaseValue
    {
      get
      {
        return base.IncreaseValue;
      }
    }

    [ReportColumnType(ColumnFieldType.VerySimpleString)]
    public new bool IsPValueComputable
    {
      get
      {
        return base.IsPValueComputable;
      }
    }

    /// <summary>
    /// IncludeAll, but not shown by default, unlike the identity columns that are also IncludeAll.
    /// </summary>
    [ReportColumnType(ColumnFieldType.FinalCall)]
    [Display("Final Call (<term>)", 42, Width = 130)]
    [IncludeAll]
    public new string FinalCall
    {
      get
      {
        return base.FinalCall;
      }
    }

    /// <summary>
    /// SampleInWellEnd is the only protocol type that includes it.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Genotype)]
    [Display("Genotype (<term>)", 43, Width = 100)]
    [IncludeOnly(ProtocolType.SampleInWellEnd)]
    public new string Genotype
    {
      get
      {
        return base.Genotype;
      }
    }

    /// <summary>
    /// Eight included types. Its title, and those of its average and SD, use a &lt;unit&gt; token
    /// where most titles use &lt;term&gt;.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Quantity)]
    [Display("Quantity (<unit>)", 51, Width = 100)]
    [IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    [IncludeOnly(ProtocolType.SampleQuantitation)]
    public new double Quantity
    {
      get
      {
        return base.Quantity;
      }
    }
    /// <summary>
    /// The IncludeOnly attribute that shares a bracket with Display counts the same as one on its
    /// own line. Quantity, Avg and SD all cover the same eight types.
    /// </summary>
    [ReportColumnType(ColumnFieldType.QuantityAverage)]
    [Display("Quantity Avg. (<unit>)", 52, Width = 100), 
    IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.SampleQuantitation)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double QuantityAverage
    {
      // Forwards the base average; no averaging over replicates happens here.
      get { return base.QuantityAverage; }
    }

    [ReportColumnType(ColumnFieldType.QuantitySD)]
    [Display("Quantity SD (<unit>)", 53, Width = 100),
     IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.SampleQuantitation)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double QuantitySD
    {
      get { return base.QuantitySD; }
    }

    /// <summary>
    /// IncludeNone is written in the same bracket as Display. The three Rel. Quant. to Std.
    /// columns, orders 61 to 63, carry it and no include list.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RelQtyToStd)]
    [Display("Rel. Quant. to Std. (for validation)", 61, Width = 130),
     IncludeNone]
    public new double RelQtyToStd
    {
      get { return base.RelQtyToStd; }
    }

    [ReportColumnType(ColumnFieldType.RelQtyToStdAvg)]
    [Display("Rel. Quant. to Std. Avg.", 62, Width = 130), 
     IncludeNone]
    public new double RelQtyToStdAvg
    {
      get { return base.RelQtyToStdAvg; }
    }

    [ReportColumnType(ColumnFieldType.RelQtyToStdSD)]
    [Display("Rel. Quant. to Std. SD", 63, Width = 130),
     IncludeNone]
    public new double RelQtyToStdSD
    {
      get { return base.RelQtyToStdSD; }
    }

    /// <summary>
    /// This column, Slope and Efficiency list seven of Quantity's eight types: every one but
    /// SampleQuantitation.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RSq)]
    [Display("R² (<term>)", 71, Width = 100)]
    [IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double RSq
    {
      get
      {
        return base.RSq;
      }
    }

    [ReportColumnType(ColumnFieldType.Slope)]
    [Display("Slope (<term>)", 72, Width = 100)]
    [IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double Slope
    {
      get
      {
        return base.Slope;
      }
    }

    /// <summary>
    /// Untitled, like WellIndex. It has no include rules even though Slope, next to it, has seven.
    /// </summary>
    [ReportColumnType(ColumnFieldType.VerySimpleString)]
    public new double Intercept
    {
      get
      {
        return base.Intercept;
      }
    }

    [ReportColumnType(ColumnFieldType.Efficiency)]
    [Display("Efficiency (%)", 73, Width = 100)]
    [IncludeOnly(ProtocolType.StdCurve)]
    [IncludeOnly(ProtocolType.QualitativeEndPointQuant)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [IncludeOnly(ProtocolType.QPCRFluorescentProbe)]
    [IncludeOnly(ProtocolType.QPCRdsDNABindingDye)]
    [IncludeOnly(ProtocolType.UserDefined)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    public new double Efficiency
    {
      get
      {
        return base.Efficiency;
      }
    }

    /// <summary>
    /// Exclusion-only, like the last-cycle columns. CtAvg, right after it, has no Display at all.
    /// </summary>
    [ReportColumnType(ColumnFieldType.CtAvgTreatInd)]
    [Display("Cq Avg. Treated Ind. (<term>)", 74, Width = 130)]
    [Exclude(ProtocolType.QualitativeMelt)]
    public new double CtAvgTreatInd
    {
      get { return base.CtAvgTreatInd; }
    }

    [ReportColumnType(ColumnFieldType.VerySimpleString)]
    public new double CtAvg
    {
      get { return base.CtAvg; }
    }

    [ReportColumnType(ColumnFieldType.CtSDTreatInd)]
    [Display("Cq SD Treated Ind. (<term>)", 75, Width = 130)]
    [Exclude(ProtocolType.QualitativeMelt)]
    public new double CtSDTreatInd
    {
      get { return base.CtSDTreatInd; }
    }

    /// <summary>
    /// Limited to ComparativeQuantitation, the same single type as the relative quantification
    /// block below.
    /// </summary>
    [ReportColumnType(ColumnFieldType.DeltaDeltaCt)]
    [Display("∆∆Cq", 75, Width = 130)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    public new double DeltaDeltaCt
    {
      // Derived here instead of read from the base. ln(1/RQC)/ln 2 equals minus the base-2
      // logarithm of RQC. RQC 4 gives ln 0.25/ln 2 = -2, RQC 0.5 gives 1, and RQC 1 gives 0. An
      // RQC of 0 makes 1/RQC positive infinity and the result positive infinity. A negative or NaN
      // RQC gives NaN.
      get { return System.Math.Log(1 / RQC) / System.Math.Log(2); }
    }

    #region Relative Quantification

    /// <summary>
    /// Every member from here to RQC_Avg_Plus_1_Ct_SD is limited to ComparativeQuantitation and
    /// forwards the base value unchanged.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RQN)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Norm. (<term>)", 81, Width = 130)]
    public new double RQN { get { return base.RQN; } }

    [ReportColumnType(ColumnFieldType.RQN_Avg)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Norm. Avg. (<term>)", 82, Width = 130)]
    public new double RQN_Avg
    {
      get { return base.RQN_Avg; }
    }

    /// <summary>
    /// Has no Width in Display, as RQN_Cv does; every other titled column here sets one.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RQN_SD)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Norm. SD (<term>)", 83)]
    public new double RQN_SD
    {
      get { return base.RQN_SD; }
    }

    [ReportColumnType(ColumnFieldType.RQN_Cv)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Norm. Cv(%) (<term>)", 84)]
    public new double RQN_Cv
    {
      get { return base.RQN_Cv; }
    }

    /// <summary>
    /// The only column in this block shown by default on a plot, Endpoint. DeltaDeltaCt reads its
    /// value through this getter.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RQC)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal.", 85, Width = 60)]
    [ShowByDefault(Plots.Endpoint)]
    public new double RQC
    {
      get { return base.RQC; }
    }

    /// <summary>
    /// Forwarded from the base rather than computed here from RQC, unlike DeltaDeltaCt. Its report
    /// type is NoSci3.
    /// </summary>
    [ReportColumnType(ColumnFieldType.NoSci3)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Log Fold Change to Cal. (<term>)", 86, Width = 95)]
    public new double FoldChangeToCalibrator
    {
      get { return base.FoldChangeToCalibrator; }
    }

    [ReportColumnType(ColumnFieldType.RQC_Avg)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Avg. (<term>)", 87, Width = 130)]
    public new double RQC_Avg
    {
      get { return base.RQC_Avg; }
    }

    [ReportColumnType(ColumnFieldType.RQC_SD)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. SD (<term>)", 88, Width = 130)]
    public new double RQC_SD
    {
      get { return base.RQC_SD; }
    }

    [ReportColumnType(ColumnFieldType.RQC_Cv)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Cv(%) (<term>)", 89, Width = 130)]
    public new double RQC_Cv
    {
      get { return base.RQC_Cv; }
    }

    /// <summary>
    /// The SEM bounds and the Cq SD bounds below are four separate base values; none is computed
    /// here from RQC_Avg or RQC_SD.
    /// </summary>
    [ReportColumnType(ColumnFieldType.RQC_Avg_Minus_1)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Avg. - 1 SEM (<term>)", 90, Width = 130)]
    public new double RQC_Avg_Minus_1
    {
      get { return base.RQC_Avg_Minus_1; }
    }

    [ReportColumnType(ColumnFieldType.RQC_Avg_Plus_1)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Avg. + 1 SEM (<term>)", 91, Width = 130)]
    public new double RQC_Avg_Plus_1
    {
      get { return base.RQC_Avg_Plus_1; }
    }

    [ReportColumnType(ColumnFieldType.RQC_Avg_Minus_1_Ct_SD)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Avg. - 1 Cq SD (<term>)", 90, Width = 130)]
    public new double RQC_Avg_Minus_1_Ct_SD
    {
      get { return base.RQC_Avg_Minus_1_Ct_SD; }
    }

    [ReportColumnType(ColumnFieldType.RQC_Avg_Plus_1_Ct_SD)]
    [IncludeOnly(ProtocolType.ComparativeQuantitation)]
    [Display("Rel. Quant. to Cal. Avg. + 1 Cq SD (<term>)", 91, Width = 130)]
    public new double RQC_Avg_Plus_1_Ct_SD
    {
      get { return base.RQC_Avg_Plus_1_Ct_SD; }
    }
    #endregion

    #region HRM

    /// <summary>
    /// The melt settings and all six Tm columns are IncludeAll. This one uses the IntCheckNA report
    /// type.
    /// </summary>
    [ReportColumnType(ColumnFieldType.IntCheckNA)]
    [IncludeAll]
    [Display("Melt Smoothing #", 101, Width = 100)]
    public new int MeltSmoothingNumberofPoints
    {
      get
      {
        return base.MeltSmoothingNumberofPoints;
      }
    }

    [ReportColumnType(ColumnFieldType.MeltNormalization)]
    [IncludeAll]
    [Display("Melt Norm.", 102, Width = 100)]
    public new string MeltNormalization
    {
      get
      {
        return base.MeltNormalization;
      }
    }

    /// <summary>
    /// The only Tm column shown by default, both through Display and on all seven plots.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Tm1)]
    [ShowByDefault(Plots.FCPropagation)]
    [ShowByDefault(Plots.HRM)]
    [ShowByDefault(Plots.AmpPlots)]
    [ShowByDefault(Plots.Endpoint)]
    [ShowByDefault(Plots.Melt_DerivativeCurve)]
    [ShowByDefault(Plots.DeltaRnVsPosition)]
    [ShowByDefault(Plots.HRMMaxStackSingleWell)]
    [IncludeAll]
    [Display("Tm Product 1 (<dissociationTerm>)", 103, ShowByDefault = true, Width = 130)]
    public new double Tm1
    {
      get
      {
        return base.Tm1;
      }
    }

    [ReportColumnType(ColumnFieldType.Tm2)]
    [IncludeAll]
    [Display("Tm Product 2 (<dissociationTerm>)", 104, Width = 130)]
    public new double Tm2
    {
      get
      {
        return base.Tm2;
      }
    }

    [ReportColumnType(ColumnFieldType.Tm3)]
    [IncludeAll]
    [Display("Tm Product 3 (<dissociationTerm>)", 105, Width = 130)]
    public new double Tm3
    {
      get
      {
        return base.Tm3;
      }
    }

    [ReportColumnType(ColumnFieldType.Tm4)]
    [IncludeAll]
    [Display("Tm Product 4 (<dissociationTerm>)", 106, Width = 130)]
    public new double Tm4
    {
      get
      {
        return base.Tm4;
      }
    }

    [ReportColumnType(ColumnFieldType.Tm5)]
    [IncludeAll]
    [Display("Tm Product 5 (<dissociationTerm>)", 107, Width = 130)]
    public new double Tm5
    {
      get
      {
        return base.Tm5;
      }
    }

    /// <summary>
    /// Uses the general DoubleCheckNA report type, where Tm1 to Tm5 each have a type of their own.
    /// </summary>
    [IncludeAll]
    [ReportColumnType(ColumnFieldType.DoubleCheckNA)]
    [Display("Tm Product 6 (<dissociationTerm>)", 108, Width = 130)]
    public new double Tm6
    {
      get
      {
        return base.Tm6;
      }
    }

    /// <summary>
    /// Order 20 places it between the last-cycle band (11 to 15) and the pre/post band (21 to 27),
    /// away from its HRM neighbours in the file. GeneExpressionContinuous only.
    /// </summary>
    [ReportColumnType(ColumnFieldType.Distinct)]
    [IncludeOnly(ProtocolType.GeneExpressionContinuous)]
    [Display("%Distinct", 20, Width = 80)]
    public new double Distinct
    {
      get
      {
        return base.Distinct;
      }
    }

    /// <summary>
    /// Writable, unlike almost every other column, so edits in the grid pass straight to the base
    /// value. It applies to the HRM plates, whose wells take manual calls.
    /// </summary>
    [Display("Call", 109, Width = 100)]
    [ReportColumnType(ColumnFieldType.HRMManualCall)]
    [IncludeOnly(ProtocolType.HRMScreening)]
    [IncludeOnly(ProtocolType.HRM)]
    public new string HRMManualCall
    {
      get
      {
        return base.HRMManualCall;
      }
      set
      {
        // The value goes only to the base setter; this class adds no check or notification of its
        // own.
        base.HRMManualCall = value;
      }
    }
    /// <summary>
    /// Writable like HRMManualCall, and limited to the same two types, HRMScreening and HRM. Its
    /// report type is VerySimpleStringHTML.
    /// </summary>
    [Display("Check", 110, Width = 50)]
    [IncludeOnly(ProtocolType.HRMScreening)]
    [IncludeOnly(ProtocolType.HRM)]
    [ReportColumnType(ColumnFieldType.VerySimpleStringHTML)]
    public new bool IsChecked
    {
      get
      {
        return base.IsChecked;
      }
      set
      {
        // Forwards the new value to the base, so reads through either type see the same state.
        base.IsChecked = value;
      }
    }
    /// <summary>
    /// Declared last but numbered 5, between Sample Name (4) and Dye (6). It is IncludeAll with no
    /// default visibility.
    /// </summary>
    [IncludeAll]
    [Display("Well Name", 5, Width = 100)]
    [ReportColumnType(ColumnFieldType.WellNames)]
    public new string WellNamesToDisplay
    {
      get
      {
        return base.WellNamesToDisplay;
      }
    }
    #endregion
    #endregion //Overrides
  }
}
