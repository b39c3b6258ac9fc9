using Agilent.AriaMx.ModelNew.ThermalProfileSetup;

namespace Agilent.AriaMx.Module.ThermalProfile
{
    /// <summary>
    /// Finds data markers in a protocol and the X range of the raw data a marker selects.
    /// Ramp n of a segment is interval 2n and plateau n is interval 2n+1.
    /// </summary>
    public static class MiniThermalProfileDataMarkerUtil
    {
        /// <summary>
        /// Returns the first ramp or plateau, in protocol order, that collects data, as a selected marker;
        /// null when none does.
        /// isMelt true takes only melt segments, false only the others, null both; isIgnoreMeltAnalysis
        /// skips melt segments. Amp and Melt selections take only their kind of segment.
        /// </summary>
        public static MiniThermalProfileDataMarker GetFirstDataMarker(IThermalProfileProtocolModel protocol,
            DataMarkerSelectionType selectionType, bool? isMelt = null, bool isIgnoreMeltAnalysis = false)
        {
            if (protocol == null)
            {
                return null;
            }
            for (int segmentNumber = 0; segmentNumber < protocol.SegmentCount; segmentNumber++)
            {
                IThermalProfileProtocolSegment segment = protocol[segmentNumber];
                bool isMeltSegment = segment.SegmentType == SegmentType.Melt;
                if ((isMelt.HasValue && isMelt.Value != isMeltSegment) || (isIgnoreMeltAnalysis && isMeltSegment) ||
                    (selectionType == DataMarkerSelectionType.Amp && isMeltSegment) ||
                    (selectionType == DataMarkerSelectionType.Melt && !isMeltSegment))
                {
                    continue;
                }
                for (int i = 0; i < segment.IntervalCount; i++)
                {
                    if (segment[i].CollectionType != CollectionType.None)
                    {
                        MiniThermalProfileDataMarker marker = new MiniThermalProfileDataMarker();
                        marker.SegmentNumber = segmentNumber;
                        marker.SegmentElementIndex = i / 2;
                        marker.SegmentElementType = i % 2 == 0 ? SegmentElement.Ramp : SegmentElement.Plateau;
                        marker.ThermalProfileProtocolSegment = segment as ThermalProfileProtocolSegment;
                        marker.IsSelected = true;
                        return marker;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// X range of the raw data of a marker: the 0-based reading index 0..requested cycles - 1 outside melt
        /// segments; in a melt segment the temperatures a ramp runs between, or a plateau's left and right temperature.
        /// </summary>
        public static void GetXRange(MiniThermalProfileDataMarker dataMarker, ThermalProfileSetupScreenModel screenModel,
            ref double xMin, ref double xMax)
        {
            if (dataMarker == null || screenModel == null || screenModel.ThermalProfileProtocol == null ||
                dataMarker.SegmentNumber < 0 || dataMarker.SegmentNumber >= screenModel.ThermalProfileProtocol.SegmentCount)
            {
                return;
            }
            IThermalProfileProtocolSegment segment = screenModel.ThermalProfileProtocol[dataMarker.SegmentNumber];
            if (segment.SegmentType != SegmentType.Melt)
            {
                xMin = 0;
                xMax = segment.NumberOfCyclesRequested - 1;
                return;
            }
            int plateauIndex = (dataMarker.SegmentElementIndex * 2) + 1;
            IThermalProfileProtocolPlateau plateau = plateauIndex < segment.IntervalCount ? segment[plateauIndex] as IThermalProfileProtocolPlateau : null;
            if (plateau == null)
            {
                return;
            }
            if (dataMarker.SegmentElementType == SegmentElement.Plateau)
            {
                xMin = plateau.LeftTemperature;
                xMax = plateau.RightTemperature;
                return;
            }
            IThermalProfileProtocolPlateau previous = plateauIndex >= 2 ? segment[plateauIndex - 2] as IThermalProfileProtocolPlateau : null;
            xMin = previous != null ? previous.RightTemperature : plateau.LeftTemperature;
            xMax = plateau.LeftTemperature;
        }
    }
}
