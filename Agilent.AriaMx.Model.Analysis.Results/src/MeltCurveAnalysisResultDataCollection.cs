/*
 * Keeps melt-curve results per plate/well/path key and derives temperature extremes, edge
 * fluorescence values and melting-temperature peak lists from each curve's CycleData.
 * CalculateMeltingTemperatureArray scans a curve whose keys are positions for local fluorescence
 * maxima that reach a threshold. SetTmProducts stores the result in m_tmProducts. The ranged
 * ComputeMeltingTemperatures overload first narrows each curve to a temperature window and re-keys
 * it from zero. It can also gather per-plate inputs for HRMPeakInterpolation, whose output
 * replaces the raw peak lists. Both compute overloads clear m_tmProducts before a run that goes
 * ahead, so the getters show only the latest results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.AriaMx.Configuration;
using Agilent.AriaMx.Math;
using Agilent.AriaMx.PeakInterpolation;
using Agilent.AriaMx.PlateSetup;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Model.Analysis.Results {
    public class MeltCurveAnalysisResultDataCollection : DissociationAnalysisDataCollection {
        /// <summary>
        /// Backing field for AnalysisTerm; it is only stored and returned here and plays no part in
        /// the Tm calculations below.
        /// </summary>
        private AnalysisTerm m_fluorescenceTerm;

        public MeltCurveAnalysisResultDataCollection() {
        }

        public double MinimumTemperature {
            get {
                // NaN is the result when there are no curves or every curve is empty, so callers
                // must test with double.IsNaN rather than compare.
                var minTemperature = double.NaN;

                // The loop stops at the first curve with points in the dictionary's enumeration
                // order, so the minimum comes from that one curve only, not from all curves
                // together.
                if (m_dissociationPlotsAnalysisDataByPlate != null && m_dissociationPlotsAnalysisDataByPlate.Count > 0)
                    foreach(var plate in m_dissociationPlotsAnalysisDataByPlate.Keys)
                        if (m_dissociationPlotsAnalysisDataByPlate[plate].CycleData.Count > 0) {
                            minTemperature = m_dissociationPlotsAnalysisDataByPlate[plate].CycleData.Min(p => p.Value.Temperature);
                            break;
                        }

                return minTemperature;
            }
        }

        public double MaximumTemperature {
            get {
                var maxTemperature = double.NaN;

                // Mirrors MinimumTemperature: the maximum of the first non-empty curve found, or
                // NaN when there is none.
                if (m_dissociationPlotsAnalysisDataByPlate != null && m_dissociationPlotsAnalysisDataByPlate.Count > 0)
                    foreach(var plate in m_dissociationPlotsAnalysisDataByPlate.Keys)
                        if (m_dissociationPlotsAnalysisDataByPlate[plate].CycleData.Count > 0) {
                            maxTemperature = m_dissociationPlotsAnalysisDataByPlate[plate].CycleData.Max(p => p.Value.Temperature);
                            break;
                        }

                return maxTemperature;
            }
        }

        public AnalysisTerm AnalysisTerm {
            get { return m_fluorescenceTerm; }
            set {
                // The setter only accepts terms listed in
                // AnalysisTermSettings.DissociationTermsCollection; the assertion runs before the
                // field is changed.
                AssertOps.IsTrue(AnalysisTermSettings.DissociationTermsCollection.Contains(value));
                m_fluorescenceTerm = value;
            }
        }

        public void GetFluorescenceAtMinMaxTemperatures(int plateIndex, int wellIndex, int pathIndex, 
                                                        out double minTemperatureFluorescence, out double maxTemperatureFluorescence) {
            // -1 marks "no value" for both outputs when the curve is missing, empty, or has only
            // NaN fluorescence.
            minTemperatureFluorescence = -1;
            maxTemperatureFluorescence = -1;

            DissociationPlotsAnalysisData dissociationAnalysisData = Get(plateIndex, wellIndex, pathIndex);
            if (dissociationAnalysisData != null && dissociationAnalysisData.CycleData.Count > 0) {
                // Only points with a real fluorescence value count when finding the extremes;
                // their temperatures are kept. For example, points (60, 100), (61, NaN) and (95,
                // 10) give extremes 60 and 95. The outputs are then 100 and 10.
                var validTemperatures = from p in dissociationAnalysisData.CycleData 
                                        where !double.IsNaN(p.Value.Fluorescence)
                                        select p.Value.Temperature;

                // The query is deferred, so Count, Min and Max each enumerate CycleData again; Min
                // and Max would throw on an empty sequence, which this check prevents.
                if (validTemperatures.Count() > 0) {
                    var minTemperature = validTemperatures.Min();
                    var maxTemperature = validTemperatures.Max();

                    // The fluorescence is taken from the first point whose temperature equals the
                    // extreme exactly; the extreme came from the same data, so at least one such
                    // point exists.
                    minTemperatureFluorescence = (from p in dissociationAnalysisData.CycleData.Values 
                                                  where p.Temperature == minTemperature 
                                                  select p.Fluorescence).First();

                    maxTemperatureFluorescence = (from p in dissociationAnalysisData.CycleData.Values 
                                                  where p.Temperature == maxTemperature 
                                                  select p.Fluorescence).First();
                }
            }
        }

        public void GetFluorescenceAtMinMaxTemperatures(int plateIndex, int wellIndex, int pathIndex, double minTemperature, double maxTemperature,
                                                        out double minTemperatureFluorescence, out double maxTemperatureFluorescence) {
            // Equal bounds mean "no window", so the call is handed to the unranged overload, which
            // looks at the whole curve.
            if (minTemperature == maxTemperature) {
                GetFluorescenceAtMinMaxTemperatures(plateIndex, wellIndex, pathIndex, out minTemperatureFluorescence, out maxTemperatureFluorescence);
                return;
            }

            minTemperatureFluorescence = -1;
            maxTemperatureFluorescence = -1;

            DissociationPlotsAnalysisData dissociationAnalysisData = Get(plateIndex, wellIndex, pathIndex);
            if (dissociationAnalysisData != null && dissociationAnalysisData.CycleData.Count > 0) {
                var dictCycleData = dissociationAnalysisData.CycleData;
                // Both bounds are inclusive. For example, with bounds 65 and 90, a point at
                // exactly 65 counts. A point at 64.9 is left out, as is any point with NaN
                // fluorescence.
                var validTemperatures = from cycleData in dictCycleData
                                                where !double.IsNaN(cycleData.Value.Fluorescence)
                                                      && cycleData.Value.Temperature >= minTemperature
                                                      && cycleData.Value.Temperature <= maxTemperature
                                                select cycleData.Value.Temperature;

                // If nothing lies in the window, both outputs stay -1 even when the curve has data
                // outside it.
                if (validTemperatures.Count() > 0) {
                    var minTemp = validTemperatures.Min();
                    var maxTemp = validTemperatures.Max();

                    minTemperatureFluorescence = (from p in dissociationAnalysisData.CycleData.Values
                                                  where p.Temperature == minTemp
                                                  select p.Fluorescence).First();

                    maxTemperatureFluorescence = (from p in dissociationAnalysisData.CycleData.Values
                                                  where p.Temperature == maxTemp
                                                  select p.Fluorescence).First();
                }
            }
        }

        /// <summary>
        /// Adds the key or replaces its existing entry, so recomputing a curve leaves one Tm vector
        /// per key.
        /// </summary>
        private void SetTmProducts(int plateWellPathkey, IDoubleVector tmArray) {
            if (m_tmProducts.ContainsKey(plateWellPathkey) == false) {
                m_tmProducts.Add(plateWellPathkey, tmArray);
            }
            else {
                if (m_tmProducts.Count > 0 && m_tmProducts.ContainsKey(plateWellPathkey)) {
                    m_tmProducts[plateWellPathkey] = tmArray;
                }
            }
        }
        /// <summary>
        /// Returns the same dictionary instance the class holds; changes made through it change the
        /// stored results.
        /// </summary>
        public Dictionary<int, IDoubleVector> GetTMProductList() {
            return m_tmProducts;
        }

        /// <summary>
        /// Replaces the held dictionary reference; later compute calls clear and refill whatever
        /// dictionary was passed in.
        /// </summary>
        public void SetTMProductList(Dictionary<int, IDoubleVector> tmProductList) {
            m_tmProducts = tmProductList;
        }

        public IDoubleVector GetTmProducts(int plateIndex, int wellIndex, int pathIndex) 
        {
            try
            {
                // The three indices are folded into one key by AnalysisUtil.GetKey, the same kind
                // of key the compute methods store under.
                var plateWellPathId = AnalysisUtil.GetKey(plateIndex, wellIndex, pathIndex);
                if (m_tmProducts.ContainsKey(plateWellPathId))
                {
                    return m_tmProducts[plateWellPathId];
                }
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
            // Null, not an empty vector, means no Tm result exists for that plate/well/path.
            return null;
        }

        /// <summary>
        /// thresholdTemperature is passed on as the fluorescence level a peak must reach. A NaN
        /// value returns before the clear, so earlier results stay in place.
        /// </summary>
        public void ComputeMeltingTemperatures(double thresholdTemperature) {
            if (double.IsNaN(thresholdTemperature)) return;
            m_tmProducts.Clear();
            DissociationPlotsAnalysisData curveAnalysisData;
            Dictionary<int, CycleDataPoint> normalizedMeltCurve;

            // Each stored curve is analysed whole; curves with no points get no entry, so
            // GetTmProducts returns null for them.
            foreach (var plateWellPathKey in m_dissociationPlotsAnalysisDataByPlate.Keys) {
                curveAnalysisData = Get(plateWellPathKey);
                var plateIndex = curveAnalysisData.PlateIndex;
                var wellIndex = curveAnalysisData.WellIndex;
                var pathIndex = curveAnalysisData.PathIndex;
                normalizedMeltCurve = curveAnalysisData.CycleData;
                
                if (normalizedMeltCurve != null && normalizedMeltCurve.Count > 0) {
                    var tmArray = CalculateMeltingTemperatureArray(normalizedMeltCurve, thresholdTemperature);
                    SetTmProducts(plateWellPathKey, tmArray);
                }
            }
        }

        /// <summary>
        /// With applyPeakInterpolation false, this matches the other overload except for the
        /// optional temperature window.
        /// </summary>
        public void ComputeMeltingTemperatures(double thresholdTemperature, double minTemperature, double maxTemperature, bool applyPeakInterpolation) {
            if (double.IsNaN(thresholdTemperature)) return;
            m_tmProducts.Clear();

            Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> dictRFUDataForHRM;
            Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> dictTmDataForHRM;
            Dictionary<int, Dictionary<int, List<double>>> dictHRMPeakInterpolatedData;
            DissociationPlotsAnalysisData curveAnalysisData;
            Dictionary<int, CycleDataPoint> selectTempDataPoints;
            Dictionary<int, CycleDataPoint> normalizedMeltCurve;

            dictRFUDataForHRM = new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>();
            dictTmDataForHRM = new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>();
            dictHRMPeakInterpolatedData = new Dictionary<int, Dictionary<int, List<double>>>();
            selectTempDataPoints = new Dictionary<int, CycleDataPoint>();
            int normalizedPos = 0;
            // Per-plate maps of well, then path, to (temperature, fluorescence) pairs for the
            // curve and to (Tm, position) pairs for its peaks, handed per plate to the
            // interpolation step.
            var rfuByPlate = new Dictionary<int, Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>>();
            var tmByPlate = new Dictionary<int, Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>>();

            foreach (var plateWellPathKey in m_dissociationPlotsAnalysisDataByPlate.Keys) {
                curveAnalysisData = Get(plateWellPathKey);
                var plateIndex = curveAnalysisData.PlateIndex;
                var wellIndex = curveAnalysisData.WellIndex;
                var pathIndex = curveAnalysisData.PathIndex;
                if (!rfuByPlate.ContainsKey(plateIndex)) {
                    rfuByPlate.Add(plateIndex, new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>());
                    tmByPlate.Add(plateIndex, new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>>());
                }
                dictRFUDataForHRM = rfuByPlate[plateIndex];
                dictTmDataForHRM = tmByPlate[plateIndex];

                // The bounds are fixed for the whole call, so every curve takes the same branch.
                // Equal bounds use the curve's own dictionary, whose keys the peak finder then
                // indexes directly.
                if (minTemperature == maxTemperature) {
                    selectTempDataPoints = curveAnalysisData.CycleData;
                }
                else
                {
                    var fulloSet = curveAnalysisData.CycleData;
                    var collection = from cycleData in fulloSet
                                        where cycleData.Value.Temperature >= minTemperature
                                              && cycleData.Value.Temperature <= maxTemperature
                                        select cycleData.Value;
                    // The filtered points are re-keyed 0, 1, 2, … because
                    // CalculateMeltingTemperatureArray reads neighbours by position. The one
                    // dictionary is reused for every curve, so it is cleared first; otherwise Add
                    // would meet key 0 again and throw.
                    normalizedPos = 0;
                    if (selectTempDataPoints != null && selectTempDataPoints.Count > 0) {
                        selectTempDataPoints.Clear();
                    }

                    foreach (var cycleData in collection) {
                        selectTempDataPoints.Add(normalizedPos, cycleData);
                        normalizedPos = normalizedPos + 1;
                    }
                }
                
                if (selectTempDataPoints != null && selectTempDataPoints.Count > 0) {
                    // The Tm vector comes back ordered by peak fluorescence, highest first.
                    var tmArray = CalculateMeltingTemperatureArray(selectTempDataPoints, thresholdTemperature);

                    if (applyPeakInterpolation) {
                        var xValues = tmArray.Data;
                        if (dictTmDataForHRM != null) {
                            // Interpolation inputs are kept per plate and keyed by well and then
                            // path within that plate.
                            if (!dictTmDataForHRM.ContainsKey(wellIndex))
                                dictTmDataForHRM.Add(wellIndex, new Dictionary<int, List<Tuple<double,double>>>());
                            if (!dictTmDataForHRM[wellIndex].ContainsKey(pathIndex))
                                dictTmDataForHRM[wellIndex].Add(pathIndex, new List<Tuple<double,double>>());

                            var valuesForHRM = new List<Tuple<double, double>>();
                            foreach (var tm in xValues) {
                                // Each Tm is paired with the position of the first windowed point
                                // at exactly that temperature. FirstOrDefault gives 0 if none
                                // matches, though every Tm is copied from one of these points. The
                                // position is stored as a double in the tuple.
                                var connPointInRFU = (from d in selectTempDataPoints where d.Value.Temperature == tm select d.Key).FirstOrDefault();
                                valuesForHRM.Add(new Tuple<double, double>(tm, connPointInRFU));
                            }

                            dictTmDataForHRM[wellIndex][pathIndex] = valuesForHRM;
                        }
                    }

                    // The raw peak list is stored now; if interpolation later yields a result for
                    // this well and path, it overwrites it.
                    SetTmProducts(plateWellPathKey, tmArray);
                }
                // Curve data is gathered even for an empty window, in which case an empty list is
                // stored for that well and path.
                if (applyPeakInterpolation) {
                    var normalizedValuesForHRM = new List<Tuple<double, double>>();
                    foreach (var k in selectTempDataPoints.Keys) {
                        normalizedValuesForHRM.Add(new Tuple<double, double>(selectTempDataPoints[k].Temperature, selectTempDataPoints[k].Fluorescence));
                    }
                    if (dictRFUDataForHRM != null) {
                        if (!dictRFUDataForHRM.ContainsKey(wellIndex))
                            dictRFUDataForHRM.Add(wellIndex, new Dictionary<int, List<Tuple<double, double>>>());
                        if (!dictRFUDataForHRM[wellIndex].ContainsKey(pathIndex))
                            dictRFUDataForHRM[wellIndex].Add(pathIndex, new List<Tuple<double, double>>());

                        dictRFUDataForHRM[wellIndex][pathIndex] = normalizedValuesForHRM;
                    }
                }
            }

            // Each plate is interpolated on its own with a fresh HRMPeakInterpolation and result
            // dictionary. Interpolated values are looked up by well and path, so inputs and
            // outputs must stay per plate.
            if (applyPeakInterpolation) {
                foreach (var plate in rfuByPlate.Keys) {
                var hrmMath = new HRMPeakInterpolation();
                dictHRMPeakInterpolatedData = new Dictionary<int, Dictionary<int, List<double>>>();
                hrmMath.PerformPeakInterpolation(rfuByPlate[plate], tmByPlate[plate], ref dictHRMPeakInterpolatedData);
                
                if (dictHRMPeakInterpolatedData != null && dictHRMPeakInterpolatedData.Count > 0) {
                    foreach (var plateWellPathKey in m_dissociationPlotsAnalysisDataByPlate.Keys) {
                        curveAnalysisData = Get(plateWellPathKey);
                        // Only curves of the plate being processed take values from this plate's
                        // result; curves with no interpolated entry keep their raw peak list.
                        if (curveAnalysisData.PlateIndex != plate) continue;
                        var wellIndex = curveAnalysisData.WellIndex;
                        var pathIndex = curveAnalysisData.PathIndex;
                        if (dictHRMPeakInterpolatedData.ContainsKey(wellIndex) &&
                            dictHRMPeakInterpolatedData[wellIndex].ContainsKey(pathIndex)) {
                            IDoubleVector updatedTmArray = new DoubleVector();
                            updatedTmArray.Data.AddRange(dictHRMPeakInterpolatedData[wellIndex][pathIndex]);
                            SetTmProducts(plateWellPathKey, updatedTmArray);
                        }
                    }
                }
                }
            }
        }

        /// <summary>
        /// tmValues must be keyed 0 to Count-1 with no gaps, since points are read by position.
        /// tmProductThreshold is compared with fluorescence, not temperature. Fewer than five
        /// points give an empty vector.
        /// </summary>
        private IDoubleVector CalculateMeltingTemperatureArray(Dictionary<int, CycleDataPoint> tmValues, double tmProductThreshold) {
            var candidateList = new List<CycleDataPoint>();
            IDoubleVector values = new DoubleVector();
            double fluorescence = 0;

            // Interior points need two neighbours on each side, so positions 2 to Count-3 are
            // checked; the first two and last two are handled after the loop.
            for (var i = 2; i < tmValues.Count - 2; i++) {
                var cycleData = tmValues[i];
                var temperature = cycleData.Temperature;
                fluorescence = cycleData.Fluorescence;

                if (fluorescence < tmProductThreshold)  continue;
                
                var oldValues = tmValues[i - 2];
                var old2Values = tmValues[i - 1];
                var newValues = tmValues[i + 1];
                var new2Values = tmValues[i + 2];

                // A peak must be at least as high as the two points before it and strictly higher
                // than the two after. On a flat top only the rightmost equal point passes. For
                // example, 5, 7, 9, 9, 6 yields position 3, not 2.
                if (fluorescence >= oldValues.Fluorescence && fluorescence >= old2Values.Fluorescence &&
                    fluorescence > newValues.Fluorescence && fluorescence > new2Values.Fluorescence)
                {
                    var tmDataPoint = new CycleDataPoint { Fluorescence = fluorescence, Temperature = temperature };
                    candidateList.Add(tmDataPoint);
                }
            }
            // Edge peaks use looser one-sided windows. With exactly five points the start checks
            // positions 0 to 3 and the end checks 1 to 4.
            if (tmValues.Count > 4) {
                var startData = tmValues[0];
                var start1Data = tmValues[1];
                var start2Data = tmValues[2];
                var start3Data = tmValues[3];

                // Position 0 counts if it beats the next two points; otherwise position 1 counts
                // if it is at least position 0 and beats positions 2 and 3. At most one start
                // candidate is added.
                if (startData.Fluorescence > start1Data.Fluorescence && startData.Fluorescence > start2Data.Fluorescence &&
                    startData.Fluorescence >= tmProductThreshold)
                {
                    var dataPoint = new CycleDataPoint { Fluorescence = startData.Fluorescence, Temperature = startData.Temperature };
                    candidateList.Add(dataPoint);
                }
                else if (start1Data.Fluorescence >= startData.Fluorescence && start1Data.Fluorescence > start2Data.Fluorescence &&
                         start1Data.Fluorescence > start3Data.Fluorescence && start1Data.Fluorescence >= tmProductThreshold)
                {
                    var dataPoint = new CycleDataPoint { Fluorescence = start1Data.Fluorescence, Temperature = start1Data.Temperature };
                    candidateList.Add(dataPoint);
                }

                var finalData = tmValues[tmValues.Count - 1];
                var final1Data = tmValues[tmValues.Count - 2];
                var final2Data = tmValues[tmValues.Count - 3];
                var final3Data = tmValues[tmValues.Count - 4];

                // The last point counts if it is at least the one before and beats the one before
                // that; otherwise the second-last counts if it beats the last and the two before
                // it. At most one end candidate is added.
                if (finalData.Fluorescence >= final1Data.Fluorescence && finalData.Fluorescence > final2Data.Fluorescence &&
                    finalData.Fluorescence >= tmProductThreshold)
                {
                    var dataPoint = new CycleDataPoint { Fluorescence = finalData.Fluorescence, Temperature = finalData.Temperature };
                    candidateList.Add(dataPoint);
                }
                else if (final1Data.Fluorescence > finalData.Fluorescence && final1Data.Fluorescence > final2Data.Fluorescence &&
                         final1Data.Fluorescence > final3Data.Fluorescence && final1Data.Fluorescence >= tmProductThreshold)
                {
                    var dataPoint = new CycleDataPoint { Fluorescence = final1Data.Fluorescence, Temperature = final1Data.Temperature };
                    candidateList.Add(dataPoint);
                }
            }

            // Only temperatures are returned, highest fluorescence first. OrderBy is stable, so
            // ties keep their order: interior peaks by position, then the start peak, then the end
            // peak. For example, fluorescence 1, 3, 8, 4, 2, 1 with threshold 5 yields just the
            // temperature at position 2.
            if (candidateList.Count > 0) {
                var list = from a in candidateList
                           orderby a.Fluorescence descending
                           select a.Temperature;
                values.Data.AddRange(list);
            }
            return values;
        }
    }
}
