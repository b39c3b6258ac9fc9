using System;

using Agilent.AriaMx.Infrastructure;
using Agilent.AriaMx.Model.Analysis;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;
using Agilent.AriaMx.ModelNew.PlateSetup;

namespace Agilent.AriaMx.Module.Analysis
{
    /// <summary>
    /// InstrumentModule abstraction of data access for an AnalysisWellData.
    /// Implements IAnalysisWellData as the factory product if client code is
    /// targeting only one instrument type, but for other situations is better
    /// built as an implementor of an instrument specific sub-interface of
    /// IAnalysisWellData.
    /// </summary>
    public class AnalysisWellData : IAnalysisWellData
    {
        private readonly PlateSetupScreenModel r_plateSetupScreenModel;  // 'model'
        private readonly int r_index;  // 'state'

        /// <summary>
        /// Concrete atractor stores the injected state, and eventually
        /// acts as the client code's access to the state.
        /// </summary>
        public AnalysisWellData(PlateSetupScreenModel plateSetupScreenModel, int index)
        {
            // Nothing is cached, so every property reads the plate setup when it is called and
            // follows later edits. index must be valid for PlateProtocol.
            r_plateSetupScreenModel = plateSetupScreenModel;
            r_index = index;
        }

        public string WellIdentifier
        {
            get
            {
                // With no protocol this returns an empty string instead of throwing.
                if (r_plateSetupScreenModel.PlateProtocol == null)
                {
                    return string.Empty;
                }
                return GetWellIdentifier(r_index, r_plateSetupScreenModel.PlateProtocol.ColumnCount);
            }
        }

        public IWellType WellType
        {
            get
            {
                if (r_plateSetupScreenModel.PlateProtocol == null)
                {
                    // Returns QpcrWellType.NULL rather than null when there is no protocol.
                    return QpcrWellType.NULL;
                }
                return r_plateSetupScreenModel.PlateProtocol[r_index].WellType;
            }
        }

        public string WellName
        {
            get
            {
                // Unlike WellIdentifier and WellType, this, IsSelected and Replicate require a
                // non-null protocol.
                return r_plateSetupScreenModel.PlateProtocol[r_index].WellName;
            }
        }

        public bool IsSelected
        {
            // Selection comes from ShallowPlateSelection at the same index as the protocol well.
            get { return r_plateSetupScreenModel.ShallowPlateSelection[r_index]; }
        }

        public int Replicate
        {
           get { return r_plateSetupScreenModel.PlateProtocol[r_index].ReplicateIndex; }
        }

        #region ElementNotifications

        /// <summary>
        /// PropertyChanged event primarily used by the UI.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ElementChanged is an event to capture any and all changes to an element. This
        /// includes all calls to the setter as well as any other methods, such as .Set().
        /// </summary>
        public event EventHandler<ElementChangedEventArgs> ElementChanged;

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Method to trigger the ElemntChanged event.
        /// </summary>
        protected void OnElementChanged(object sender, ElementChangedEventArgs e)
        {
            if (this.ElementChanged != null)
            {
                this.ElementChanged(sender, e);
            }
        }

        #endregion

        #region Utility
        /// <summary>
        /// Row-major layout with row letters starting at 'A' (65). For example, index 13 with 12
        /// columns gives row 1 and column 2, so "B2". Zero or negative columns give an empty
        /// string.
        /// </summary>
        private static string GetWellIdentifier(int index, int columns)
        {
            if (columns > 0)
            {
                int column = index % columns + 1;
                int row = index / columns;
                return new string((char)(row + 65), 1) + column.ToString();
            }
            return string.Empty;
        }
        #endregion

        #region IElementPropertyAccess Members

        //Not used, so these members are not supported
        public string[][] AllPropertyKeys
        {
            get { throw new NotSupportedException(); }
        }

        public object GetColumnarDataForPropertyKey(string key)
        {
            throw new NotSupportedException();
        }

        public object[] GetColumnarDataForPropertyKeys(string[] keys)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
