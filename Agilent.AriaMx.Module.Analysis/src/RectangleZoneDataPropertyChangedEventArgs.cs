/*
 * Carries the RectangleZoneData whose bounds were just rewritten from a resized rectangle, for
 * RectangleZoneDataPropertyChanged listeners.
 */
using System;
using Agilent.AriaMx.Model.Analysis;

namespace Agilent.AriaMx.Module.Analysis
{
    public class RectangleZoneDataPropertyChangedEventArgs : EventArgs
    {
        public RectangleZoneDataPropertyChangedEventArgs(RectangleZoneData rectangleZoneData)
        {
            RectangleZoneData = rectangleZoneData;
        }
        public RectangleZoneData RectangleZoneData { get; private set; }
    }
}
