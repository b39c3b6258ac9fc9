/*
 * Groups the analysis screen state for one experiment and saves it to XML as one element. That
 * state is term settings, a filter model, chart settings, screen settings and an attached plate
 * analysis. The experiment key set here is passed down to the term settings and the filter model
 * so they stay in step. ReadXml and WriteXml visit the children in the same fixed order (term
 * settings, filter, charts, then screen settings), and that order must match for a saved model to
 * read back. Dispose releases the disposable children and drops the references, while Reset only
 * clears chart and screen settings.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.AriaMx.Model.Analysis
{
    public class AnalysisScreenModel : IXmlSerializable, IDisposable
    {
        private string m_experimentKey;
           
        public AnalysisScreenModel()
        { 
            this.FilterModel = new FilterModel(); 
            TermSettings = new AnalysisTermSettings();
            ChartSettings = new ChartSettingCollection(); 
            ScreenSettings = new AnalysisScreenSettings(); 
        }
          
        public string ExperimentKey
        {
            get
            {
                return m_experimentKey;
            }
            set
            {
                // Returning early on an equal value means the key is not pushed to the children
                // again, so setting the same key twice does nothing.
                if (m_experimentKey == value) { return; }
                m_experimentKey = value;
                // The null checks matter after Dispose, which sets these properties to null.
                if (TermSettings != null) { TermSettings.ExperimentKey = value; }
                if (FilterModel != null) { FilterModel.ExperimentKey = value; }
            }
        }
         
        public IPlateAnalysis PlateAnalysis { get; set; }
         
        public AnalysisTermSettings TermSettings { get; private set; }
         
        public FilterModel FilterModel { get; private set; }
         
        public ChartSettingCollection ChartSettings { get; private set; }
         
        public AnalysisScreenSettings ScreenSettings { get; private set; }
          
        /// <summary>
        /// When true, WriteXml leaves out chart and screen settings, so the element holds only the
        /// plot type, term settings and filter.
        /// </summary>
        public bool IgnoreWriteScreenSetting { get; set; }
         
        public Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots SelectedPlotType { get; set; }

        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Read advances one node, so the SelectedPlotType attribute is looked up on the node
            // after the reader's starting position; Enum.Parse throws if the name is not a member
            // of Plots.
            reader.Read();
            if (reader.GetAttribute("SelectedPlotType") != null)
            {
                SelectedPlotType = (Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots)
                    Enum.Parse(typeof(Agilent.AriaMx.ModelNew.Generic.ChartSetting.Plots), reader.GetAttribute("SelectedPlotType"));
            }
            TermSettings.ReadXml(reader);
            FilterModel.ReadXml(reader);
            ChartSettings.ReadXml(reader); 
            // Screen settings are optional: if the stream ends after the chart settings,
            // ScreenSettings keeps its current contents.
            if (reader.EOF) { return; } 
            ScreenSettings.ReadXml(reader); 
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("MultiPlateAnalysisModel");
            writer.WriteAttributeString("SelectedPlotType", SelectedPlotType.ToString());
            TermSettings.WriteXml(writer);
            FilterModel.WriteXml(writer); 
            if (!IgnoreWriteScreenSetting)
            {
                ChartSettings.WriteXml(writer); 
                ScreenSettings.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {  
                // The assigned PlateAnalysis is disposed here, so this model owns whatever
                // instance is set on it.
                if (PlateAnalysis != null) { PlateAnalysis.Dispose(); PlateAnalysis = null; }
                
                FilterModel = null;
                    
                TermSettings = null; 
                if (ChartSettings != null) { ChartSettings.Dispose(); ChartSettings = null; } 
                if (ScreenSettings != null) { ScreenSettings.Dispose(); ScreenSettings = null; }
            }
        }

        public void Reset()
        { 
            if (ChartSettings != null) { ChartSettings.CleanUpChartSettings(); } 
            if (ScreenSettings != null) { ScreenSettings.Reset(); }
        }

        #endregion
    }
}
