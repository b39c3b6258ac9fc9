using System;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using Agilent.AriaMx.ModelNew.Generic.GeneralNew;

namespace Agilent.AriaMx.ModelNew.ThermalProfileSetup
{
    public enum CollectionType
    {
        All, 
        End, 
        None,
        One,
        Optical,
        Zero,
        Continuous,
        SingleCollection,
        Acquisition,
        Both
    }
    /// <summary>
    /// An interval in this context is a sub-segment of a segment in which the temperature is either constant
    /// (a plateau) or is transitioning betwen two temperatures (a ramp).
    /// </summary>
    public interface IThermalProfileProtocolInterval : IElement,
        INotifyPropertyChanged, IKeyAccessibleElement, IXmlSerializable, IDisposable
    {
        #region -- Properties --

        /// <summary>
        /// The segment which holds this interval. This property shouldn't be
        /// used except by the parent segment itself. It only exists to help with the management of PlateauRamp pairs.
        /// </summary>
        IThermalProfileProtocolSegment ParentSegment { get; set; }

        /// <summary>
        /// IsCollectDataEnabled is read-only here; the collection setting itself is set through
        /// CollectionType.
        /// </summary>
        bool IsCollectDataEnabled { get; }

        CollectionType CollectionType { get; set; }
        int EndpointCount { get; }
        int StepCount { get; }

        #endregion Properties
    }
}
