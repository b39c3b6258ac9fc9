using System;
using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Model.PlateRunData
{
    /// <summary>
    /// Provides data for instrument data events.
    /// </summary>
    public class InstrumentDataEventArgs : EventArgs
    {
        /// <summary>
        /// The data collection indicator member variable.
        /// </summary>
        private InstrumentDataCollectionProgress dataCollectionIndicator;

        /// <summary>
        /// Gets or sets the index of the segment.
        /// </summary>
        /// <value>
        /// The index of the segment.
        /// </value>
        public int SegmentIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the segment element.
        /// </summary>
        /// <value>
        /// The index of the segment element.
        /// </value>
        public int SegmentElementIndex { get; set; }

        /// <summary>
        /// Gets or sets the type of the segment element.
        /// </summary>
        /// <value>
        /// The type of the segment element.
        /// </value>
        public SegmentElement SegmentElementType { get; set; }

        /// <summary>
        /// Gets or sets the index of the cycle.
        /// </summary>
        /// <value>
        /// The index of the cycle.
        /// </value>
        public int CycleIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the plateau end point.
        /// </summary>
        /// <value>
        /// The index of the plateau end point.
        /// </value>
        public int PlateauEndPointIndex { get; set; }

        /// <summary>
        /// Gets or sets the index ramp step.
        /// </summary>
        /// <value>
        /// The index ramp step.
        /// </value>
        public int RampStepIndex { get; set; }

        /// <summary>
        /// Gets or sets the current experiment name.
        /// </summary>
        /// <value>
        /// The current experiment name.
        /// </value>
        public string CurrentExperimentName { get; set; }

        /// <summary>
        /// Gets or sets the data collection indicator.
        /// </summary>
        public InstrumentDataCollectionProgress DataCollectionIndicator
        {
            // Plain backing-field access with no validation or change notification.
            get
            {
                return this.dataCollectionIndicator;
            }
            // Setting this raises no event; subscribers see the new value only when they read the
            // args.
            set
            {
                this.dataCollectionIndicator = value;
            }
        }
    }
}
