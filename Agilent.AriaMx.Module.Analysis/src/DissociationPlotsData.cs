/*
 * Keeps, for each plate of a multi-plate run, a grid of per-well optical-path lists that holds one
 * DissociationPlotsGraphData per well and assigned dye. The constructor sizes each plate grid from
 * its protocol's width and height. It then subscribes to that protocol's ElementChanged and builds
 * the entries through InitializeGraphData, and later protocol changes rebuild them through the
 * same method. The plate models and the grid dictionary are state that every method reads, and
 * CleanUp detaches the handlers and then nulls both.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.Generic.Plate;
using Agilent.AriaMx.ModelNew.PlateRun;
using Agilent.AriaMx.ModelNew.PlateSetup;
using Agilent.AriaMx.Math;

namespace Agilent.AriaMx.Module.Analysis
{
  public class DissociationPlotsData : IDissociationPlotsData, INotifyPropertyChanged, ICleanable
  {
    #region Fields
    /// <summary>
    /// Source of plate count, protocols and analysis settings; set in the constructor and cleared
    /// by CleanUp.
    /// </summary>
    private MultiPlateRunScreenSetModel m_multiplateRunScreenSetModel;
    /// <summary>
    /// Keyed by plate index 0..PlateCount-1; each plate grid is addressed as [wellIndex][dyeIndex],
    /// with the well index taken from the protocol's linear well numbering.
    /// </summary>
    private Dictionary<int, Plate<OpticalPathList<DissociationPlotsGraphData>>> m_plateGraphData;
    /// <summary>
    /// Set when a plot entry raises a DissociationPlotDataEventArgs change, and cleared only in the
    /// finally block of UpdateReplicatePlotsVisibility.
    /// </summary>
    private bool m_inProgress = false;
    /// <summary>
    /// Re-entry guard for InitializeGraphData, so a rebuild that triggers another protocol event
    /// does not start a nested rebuild.
    /// </summary>
    private bool m_updatingGraphData = false;

    /// <summary>
    /// Builds the placeholder value for each plate cell: an optical-path list with six slots, each
    /// filled by the static DefaultGenerateGraphData. The lambda reads that static field only when
    /// it runs, and static fields are initialised before any instance, so declaring it later in the
    /// class does not matter.
    /// </summary>
    private GenerateAction<OpticalPathList<DissociationPlotsGraphData>> DefaultGenerateAction =
         new GenerateAction<OpticalPathList<DissociationPlotsGraphData>>(
             () =>
             {
               var index = 6;
               var ret = new OpticalPathList<DissociationPlotsGraphData>();
               ret.InitializeDefault(DefaultGenerateGraphData);
               ret.SetElementCount(index);
               return ret;
             });
    #endregion

    #region Properties
    #region PlateGraphData

    public Dictionary<int, Plate<OpticalPathList<DissociationPlotsGraphData>>> PlateGraphData
    {
      get { return m_plateGraphData; }
      // Only this setter raises the PlateGraphData notification; InitializeGraphData and
      // UpdateGraphDataSize write the field or its entries directly, so rebuilds are not
      // announced.
      set
      {
        m_plateGraphData = value;
        OnPropertyChanged("PlateGraphData");
      }
    }

    #endregion PlateGraphData
    #endregion

    #region Ctor

    public DissociationPlotsData(MultiPlateRunScreenSetModel multiPlateModel)
    {
      int colCount = 0;
      int rowCount = 0;
      m_multiplateRunScreenSetModel = multiPlateModel;
      m_plateGraphData = new Dictionary<int, Plate<OpticalPathList<DissociationPlotsGraphData>>>();

      // Every plate index gets an entry up front, so InitializeGraphData can index
      // m_plateGraphData without a key check.
      for (int plateIndex = 0; plateIndex < multiPlateModel.PlateCount; plateIndex++)
      {
        var plateGraphData = new Plate<OpticalPathList<DissociationPlotsGraphData>>();
        plateGraphData.InitializeDefault(DefaultGenerateAction);

        colCount = multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.Width;
        rowCount = multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.Height;

        // Each subscription made here is removed again in CleanUp; until then the protocol's event
        // keeps a reference to this object.
        multiPlateModel[plateIndex].PlateSetupScreenModel.PlateProtocol.ElementChanged += PlateProtocol_ElementChanged;
        plateGraphData.SetWidth(colCount);
        plateGraphData.SetHeight(rowCount);
        m_plateGraphData.Add(plateIndex, plateGraphData);
      }
      InitializeGraphData();
    }


    #endregion

    #region Methods

    /// <summary>
    /// Rebuilds all plates on any protocol element change, with three exceptions: grid-size
    /// changes, HRM manual-call changes, and changes raised while the protocol's ValueIsAdjusting
    /// is set. A resize is still picked up on the next rebuild, where InitializeGraphData compares
    /// dimensions.
    /// </summary>
    void PlateProtocol_ElementChanged(object sender, ElementChangedEventArgs e)
    {
      if (e is GridSizeChangedEventArgs)
      {
        return;
      }
      if (e.IsHRMManulCallChangedEventArgs())
      {
        return;
      }
      var plateProtocol = sender as IPlateProtocolModel;
      if (plateProtocol.ValueIsAdjusting)
        return;

      InitializeGraphData();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Recreates a plot entry for each well that has a WellType and each optical path with an
    /// assigned dye name, on every plate. Slots that fail those tests keep whatever the grid
    /// already held, which in a freshly sized grid is the generator's default entry. Example: a
    /// well with dyes assigned on paths 0 and 2 of four gets new entries at [well][0] and [well][2]
    /// only.
    /// </summary>
    internal void InitializeGraphData()
    {
      if (m_updatingGraphData)
      {
        return;
      }
      m_updatingGraphData = true;
      for (int plateIndex = 0; plateIndex < m_multiplateRunScreenSetModel.PlateCount; plateIndex++)
      {
        var singlePlateModel = m_multiplateRunScreenSetModel[plateIndex];
        var plateGraphData = m_plateGraphData[plateIndex];
        var wellCount = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.WellCount;
        var dyeCount = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.OpticalPathCount;

        // A protocol whose width or height no longer matches the stored grid gets a new default
        // grid. The local is re-read because UpdateGraphDataSize stores a different object.
        if (singlePlateModel.PlateSetupScreenModel.PlateProtocol.Width != plateGraphData.Width ||
            singlePlateModel.PlateSetupScreenModel.PlateProtocol.Height != plateGraphData.Height)
        {
          UpdateGraphDataSize(plateIndex, singlePlateModel.PlateSetupScreenModel.PlateProtocol.Width,
                              singlePlateModel.PlateSetupScreenModel.PlateProtocol.Height);
          plateGraphData = m_plateGraphData[plateIndex];
        }
        for (int wellIndex = 0; wellIndex < wellCount; wellIndex++)
        {
          if (singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType == null)
            continue;

          // One AnalysisWellData per well is shared by all of that well's dye entries.
          AnalysisWellData analysisWellData =
            new AnalysisWellData(singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel, wellIndex);

          for (int dyeIndex = 0; dyeIndex < dyeCount; dyeIndex++)
          {
            if (string.IsNullOrEmpty(singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex][dyeIndex].AssignedDyeName))
              continue;

            var disPlotData = new DissociationPlotsGraphData(plateIndex, wellIndex, dyeIndex);
            disPlotData.AnalysisWellData = analysisWellData;
            disPlotData.DyeName =
              singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex][dyeIndex].
                AssignedDyeName;
            disPlotData.Visible = true;
            disPlotData.HRMManualCall = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex][dyeIndex].HRMManualCall;
            disPlotData.IsChecked = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex][dyeIndex].IsChecked;
            // CleanUp removes this handler only from entries that still pass the same WellType and
            // dye-name tests.
            disPlotData.PropertyChanged += DisPlotData_PropertyChanged;
            plateGraphData[wellIndex][dyeIndex] = disPlotData;
          }
        }
        // Writes the plate grid back to the dictionary, adding the key if it is missing; a grid
        // with no elements leaves the dictionary entry as it was.
        if (plateGraphData.ElementCount > 0 && m_plateGraphData != null)
        {
          if (!m_plateGraphData.ContainsKey(plateIndex))
          {
            m_plateGraphData.Add(plateIndex, plateGraphData);
          }
          else
          {
            m_plateGraphData[plateIndex] = plateGraphData;
          }
        }
      }
      m_updatingGraphData = false;
    }
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }

    /// <summary>
    /// Every change notification from DissociationPlotsGraphData uses
    /// DissociationPlotDataEventArgs, so setting any notifying property on any entry sets
    /// m_inProgress.
    /// </summary>
    void DisPlotData_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e is DissociationPlotDataEventArgs && !m_inProgress)
      {
        m_inProgress = true;
      }
    }

    /// <summary>
    /// When the plate's analysis criteria use replicates, hides the same dye's trace in every other
    /// well of this entry's replicate group and leaves this well's trace as set. Example: with a
    /// group of wells 3, 4 and 5 and an entry at well 4, Visible becomes false at [3][dye] and
    /// [5][dye]. A replicate of -1, or one missing from the protocol's replicate map, changes
    /// nothing.
    /// </summary>
    void UpdateReplicatePlotsVisibility(DissociationPlotsGraphData plotGraphData)
    {

      try
      {
        if (m_plateGraphData != null && m_plateGraphData.Count > 0)
        {
          var plateIndex = plotGraphData.PlateIndex;
          var wellIndex = plotGraphData.WellIndex;
          var dyeIndex = plotGraphData.DyeIndex;
          var replicate = plotGraphData.AnalysisWellData.Replicate;
          var singlePlateModel = m_multiplateRunScreenSetModel[plateIndex];
          if (!singlePlateModel.AnalysisScreenModel.AnalysisCriteria.UseReplicates)
          {
            return;
          }

          var replicateinfo = singlePlateModel.PlateSetupScreenModel.PlateProtocol.GetReplicateInfo();
          if (replicate != -1 && replicateinfo.ContainsKey(replicate))
          {
            IntegerVector wells = replicateinfo[replicate];
            foreach (int well in wells)
            {
              if (well != wellIndex)
              {
                m_plateGraphData[plateIndex][well][dyeIndex].Visible = false;
              }
            }
          }
        }

      }
      finally
      {
        // Runs on every exit, including the early return when replicates are off, so m_inProgress
        // is reset here whichever path was taken.
        m_inProgress = false;
      }

    }

    /// <summary>
    /// Replaces the plate's grid with a new default-filled one of the given size rather than
    /// resizing in place; the old grid and its entries are dropped from the dictionary.
    /// </summary>
    private void UpdateGraphDataSize(int plateIndex, int width, int height)
    {
      var plateGraphData = new Plate<OpticalPathList<DissociationPlotsGraphData>>();
      plateGraphData.InitializeDefault(DefaultGenerateAction);
      plateGraphData.SetWidth(width);
      plateGraphData.SetHeight(height);
      m_plateGraphData[plateIndex] = plateGraphData;
    }

    /// <summary>
    /// Returns at once on a second call, because the model reference is nulled at the end.
    /// </summary>
    public void CleanUp()
    {
      if (m_multiplateRunScreenSetModel == null)
        return;

      DissociationPlotsGraphData plotGraphData = null;
      for (int plateIndex = 0; plateIndex < m_multiplateRunScreenSetModel.PlateCount; plateIndex++)
      {
        var singlePlateModel = m_multiplateRunScreenSetModel[plateIndex];
        // Detaches from each protocol, matching the subscription made in the constructor.
        singlePlateModel.PlateSetupScreenModel.PlateProtocol.ElementChanged -= PlateProtocol_ElementChanged;
        if (m_plateGraphData.ContainsKey(plateIndex))
        {
          var plateGraphData = m_plateGraphData[plateIndex];
          var wellCount = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.WellCount;
          var dyeCount = singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol.OpticalPathCount;
          for (int wellIndex = 0; wellIndex < wellCount; wellIndex++)
          {
            if (singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex].WellType == null)
              continue;

            for (int dyeIndex = 0; dyeIndex < dyeCount; dyeIndex++)
            {
              if (string.IsNullOrEmpty(singlePlateModel.AnalysisScreenModel.PlateSetupScreenModel.PlateProtocol[wellIndex][dyeIndex].AssignedDyeName))
                continue;

              // Applies the same WellType and dye-name filters as InitializeGraphData, so it
              // visits the slots where that method attached the handler.
              plotGraphData = plateGraphData[wellIndex][dyeIndex];
              plotGraphData.PropertyChanged -= DisPlotData_PropertyChanged;
            }
          }
          // Disposes the plate grid once its entries are detached.
          plateGraphData.Dispose();

        }
      }
      m_plateGraphData.Clear();
      m_plateGraphData = null;
      m_multiplateRunScreenSetModel = null;
    }
    #endregion

    /// <summary>
    /// Placeholder entry for unfilled optical-path slots: plate, well and dye indices stay 0,
    /// Enabled is true from the parameterless constructor, and Visible is set true here.
    /// </summary>
    private static GenerateAction<DissociationPlotsGraphData> DefaultGenerateGraphData =
       new GenerateAction<DissociationPlotsGraphData>(
           () =>
           {
             var ret = new DissociationPlotsGraphData();
             ret.Visible = true;
             return ret;
           });

  }




}
