/*
 * Holds one dissociation trace for a single plate, well and optical path, together with display
 * state such as visibility, highlighting and mouse-over. The plate, well and dye indices can be
 * set only through the three-argument constructor. Every property change is reported with
 * DissociationPlotDataEventArgs, the type DissociationPlotsData checks for in its handler.
 */
using System.ComponentModel;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.Module.Analysis
{
  public class DissociationPlotsGraphData : IAnalysisFilterableData, IElement, IKeyAccessibleElement, INotifyPropertyChanged
  {

    #region Fields

    private string m_dyeName;
    private bool m_visible;
    private bool m_isHighlighted;
    private bool m_isVisibleBeforeHighlighted;
    private bool m_isMouseOver;

    #endregion

    #region Properties

    public string DyeName
    {
      get
      {
        return m_dyeName;
      }
      set
      {
        m_dyeName = value;
        OnPropertyChanged("DyeName");
      }
    }

    /// <summary>
    /// Raises a notification on every set, even when the value is unchanged, unlike the highlight
    /// and mouse-over flags below.
    /// </summary>
    public bool Visible
    {
      get
      {
        return m_visible;
      }
      set
      {
        m_visible = value;
        OnPropertyChanged("Visible");
      }
    }

    /// <summary>
    /// Shared among all dye entries of the same well when the entries are built by
    /// DissociationPlotsData.
    /// </summary>
    public IAnalysisWellData AnalysisWellData { get; set; }

    public bool Enabled
    {
      get;
      set;
    }

    /// <summary>
    /// Stays 0 for entries made with the parameterless constructor, such as the grid placeholders.
    /// </summary>
    public int PlateIndex
    {
      get;
      private set;
    }
    public int WellIndex { get; private set; }

    public int DyeIndex { get; private set; }

    /// <summary>
    /// Skips the notification when the value does not change, so setting the same value again
    /// raises no event.
    /// </summary>
    public bool IsHighlighted
    {
      get
      {
        return m_isHighlighted;
      }
      set
      {
        if (m_isHighlighted == value)
        {
          return;
        }
        m_isHighlighted = value;
        OnPropertyChanged("IsHighlighted");
      }
    }

    /// <summary>
    /// Stored separately from Visible; setting it does not change Visible.
    /// </summary>
    public bool IsVisibleBeforeHighlighted
    {
      get
      {
        return m_isVisibleBeforeHighlighted;
      }
      set
      {
        if (m_isVisibleBeforeHighlighted == value)
        {
          return;
        }
        m_isVisibleBeforeHighlighted = value;
        OnPropertyChanged("IsVisibleBeforeHighlighted");
      }
    }

    public bool IsMouseOver
    {
      get
      {
        return m_isMouseOver;
      }
      set
      {
        if (m_isMouseOver == value)
        {
          return;
        }
        m_isMouseOver = value;
        OnPropertyChanged("IsMouseOver");
      }
    }

    public bool IsChecked
    {
      get;
      set;
    }

    public string HRMManualCall { get; set; }

    #endregion

    #region Ctor

    /// <summary>
    /// Enabled starts true while m_visible starts false, so callers set Visible themselves.
    /// </summary>
    public DissociationPlotsGraphData()
    {
      Enabled = true;
    }

    /// <summary>
    /// The three flag assignments repeat the fields' default values.
    /// </summary>
    public DissociationPlotsGraphData(int plateIndex, int wellIndex, int dyeIndex)
      : this()
    {
      PlateIndex = plateIndex;
      WellIndex = wellIndex;
      DyeIndex = dyeIndex;
      m_isHighlighted = false;
      m_isVisibleBeforeHighlighted = false;
      m_isMouseOver = false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Wraps this instance and the property name in DissociationPlotDataEventArgs; the handler in
    /// DissociationPlotsData acts only on that type.
    /// </summary>
    protected void OnPropertyChanged(string name)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new DissociationPlotDataEventArgs(this, name));
      }
    }

    #endregion

    #region Event implementations

    public event PropertyChangedEventHandler PropertyChanged;
    public event System.EventHandler<ElementChangedEventArgs> ElementChanged; 

    #endregion

    protected void OnElementChanged(object sender, ElementChangedEventArgs e)
    {
      if (ElementChanged != null)
      {
        ElementChanged(sender, e);
      }
    }

    #region IKeyAccessibleElement Members


    public string[][] AllPropertyKeys
    {
      get { return null; }
    }

    public object GetColumnarDataForPropertyKey(string key)
    {
      return null;
    }

    public object[] GetColumnarDataForPropertyKeys(string[] keys)
    {
      return null;
    }

    #endregion
  }



}
