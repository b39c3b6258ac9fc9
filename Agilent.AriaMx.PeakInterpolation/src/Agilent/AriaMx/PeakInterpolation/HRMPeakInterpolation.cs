/*
 * Refines melt-peak positions by fitting a parabola around each candidate in oldTMProduct_, whose
 * Item2 indexes the raw (x, y) series of the same well and channel. A 7-point window is tried
 * first, then 5 points, and the vertex x of the first accepted fit goes to newTMProduct_.
 * Candidates with no accepted fit are dropped, so output lists can be shorter than input lists.
 */
using System;
using System.Collections.Generic;

namespace Agilent.AriaMx.PeakInterpolation
{
    public class HRMPeakInterpolation
    {
        public HRMPeakInterpolation()
        { 
        }

        /// <summary>
        /// rawData_ must hold every well and channel key found in oldTMProduct_; Add throws if
        /// newTMProduct_ already has a well key.
        /// </summary>
        public void PerformPeakInterpolation(Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> rawData_, Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> oldTMProduct_, ref Dictionary<int, Dictionary<int, List<double>>> newTMProduct_ )
        {
            if (oldTMProduct_ != null)
            {
                foreach (int wellIndex in oldTMProduct_.Keys)
                {
                    newTMProduct_.Add(wellIndex, new Dictionary<int, List<double>>());
                    foreach (int fluorescentChannelIndex in oldTMProduct_[wellIndex].Keys)
                    {
                        List<Tuple<double, double>> tmList = oldTMProduct_[wellIndex][fluorescentChannelIndex];
                        newTMProduct_[wellIndex].Add(fluorescentChannelIndex, new List<double>());
                        foreach (Tuple<double, double> tm in tmList)
                        {
                            // Only Item2 is read, as an index into the raw series.
                            int TmIndex = (int)tm.Item2;
                            bool flag = true;
                            double dblX0 = 0;

                            LeastSquareQuadraticRegression LSQuariRegress = new LeastSquareQuadraticRegression();
                            int displaceValue = 0;
                            // displaceValue shrinks the window when fewer than 3 points lie on one
                            // side. For example, TmIndex 2 gives 1, so only a 5-point fit over
                            // indices 0..4 runs; TmIndex 1 gives 2, so no fit runs.
                            if (TmIndex < 3)
                                displaceValue = 3 - TmIndex;
                            else if (rawData_[wellIndex][fluorescentChannelIndex].Count - (TmIndex + 1) < 3)
                                displaceValue = 3 - (rawData_[wellIndex][fluorescentChannelIndex].Count - (TmIndex + 1));

                            // Once a fit is accepted, flag stays false and later passes change
                            // nothing.
                            while (displaceValue < 2)
                            {
                                if (flag == true)
                                {
                                    int halfWidth = 3 - displaceValue;
                                    // Shifting x so the window starts at 0 keeps the x^4 sums
                                    // small.
                                    dblX0 = rawData_[wellIndex][fluorescentChannelIndex][TmIndex - halfWidth].Item1;

                                    LSQuariRegress.Clear();
                                    for (int ir = TmIndex - halfWidth; ir <= TmIndex + halfWidth; ir++)
                                    {
                                        double x = rawData_[wellIndex][fluorescentChannelIndex][ir].Item1 - dblX0;
                                        double y = rawData_[wellIndex][fluorescentChannelIndex][ir].Item2;
                                        LSQuariRegress.AddPoints(x, y);
                                    }

                                    // A fit is accepted when its RMS residual is within 6% of the
                                    // window's y range.
                                    flag = LSQuariRegress.GetAcceptanceError(0.06) > 1 ? true : false;
                                }

                                displaceValue = displaceValue + 1;
                            }

                            if (flag == false)
                            {
                                // Vertex -B/(2A) of the shifted parabola, moved back by dblX0.
                                double dblPeak = (LSQuariRegress.TermB() / -2) / LSQuariRegress.TermA() + dblX0;
                                newTMProduct_[wellIndex][fluorescentChannelIndex].Add(dblPeak);
                            }
                        }
                    }
                }
            }            
        }

    }
}
