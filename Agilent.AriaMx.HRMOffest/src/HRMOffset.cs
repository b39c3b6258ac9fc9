/*
 * Shifts each melt curve's temperatures by a per-channel offset, then re-reads the fluorescence at
 * the original temperatures by linear interpolation along the shifted curve. The offsets come from
 * the last "Offset Data" line of hcpCalb.txt when that file exists and yields one, otherwise from
 * temperatureOffsetData, and either source is indexed by the outer dictionary key. Each inner list
 * is replaced in the caller's dictionary with tuples of original temperature, original
 * fluorescence and interpolated fluorescence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace Agilent.AriaMx.HRMOffest
{
    /// <summary>
    /// The class holds no fields, so one instance can serve any number of calls.
    /// </summary>
    public class HRMOffset
    {
        public HRMOffset()
        {

        }

        /// <summary>
        /// Item3 temporarily holds the shifted temperature, then is replaced by the interpolated
        /// fluorescence. Always returns 0.
        /// </summary>
        public int HRMApplyFluorescenceOffset(ref List<double> temperatureOffsetData, ref Dictionary<int, Dictionary<int, List<Tuple<double, double, double>>>> InstrumentData)
        {
            // Stays null unless a matching line is found, and null selects the caller's
            // temperatureOffsetData below.
            string[] offsetdata = null;
            try
            {
                // A relative path, so the file is looked up in the current working directory.
                string path = "hcpCalb.txt";
                if (File.Exists(path))
                {
                    StreamReader file = new StreamReader(path);
                    string hcpCalbData = file.ReadToEnd();
                    file.Close();
                    // Splitting on '\n' alone leaves a trailing '\r' on lines from CRLF files,
                    // which the invariant-culture parse below accepts as trailing white space.
                    string[] hcpCalbDataLines = hcpCalbData.Split('\n');

                    foreach (string line in hcpCalbDataLines)
                    {
                        if (line.IndexOf("Offset Data") != -1)
                        {
                            // Only the last line containing "Offset Data" wins; the values are the
                            // text after the first '='.
                            string offsetText = line.Substring(line.IndexOf('=') + 1);
                            offsetdata = offsetText.Split(',');
                        }
                    }
                }
            }
            catch
            {}


            // Outer keys are assumed to run 0 to Count - 1 and double as the offset index; a gap
            // throws KeyNotFoundException.
            for (int i = InstrumentData.Keys.Count, j = 0; j < i; j++)
            {
                // The offset source must hold an entry at every j from 0 to Count - 1, or the
                // indexing below throws outside the try block.
                Dictionary<int, List<Tuple<double, double, double>>> AvgData = InstrumentData[j];
                List<int> updatedAvgDataKey = new List<int>();
                // Keys are copied first because assigning AvgData[t] while enumerating Keys would
                // invalidate the enumerator.
                foreach (int t in AvgData.Keys)
                {
                    updatedAvgDataKey.Add(t);
                }
                foreach (int t in updatedAvgDataKey)
                {
                    List<Tuple<double, double, double>> datasetOrg = AvgData[t];
                    List<Tuple<double, double, double>> dataset = new List<Tuple<double, double, double>>();
                    List<Tuple<double, double, double>> datasetOut = new List<Tuple<double, double, double>>();
                    foreach (Tuple<double, double, double> point in datasetOrg)
                    {
                        Tuple<double, double, double> datasetoffset;
                        if (offsetdata != null)
                        {
                            // The string is parsed again for every point, with the invariant
                            // culture so that '.' is the decimal separator whatever the machine's
                            // locale.
                            datasetoffset = new Tuple<double, double, double>(point.Item1, point.Item2, (point.Item1 + Convert.ToDouble(offsetdata[j], CultureInfo.InvariantCulture)));
                        }
                        else
                        {
                            datasetoffset = new Tuple<double, double, double>(point.Item1, point.Item2, (point.Item1 + temperatureOffsetData[j]));
                        }

                        dataset.Add(datasetoffset);
                    }

                    // The bracket search pairs each point with its predecessor, so shifted
                    // temperatures must be in ascending order for a point to find its segment.
                    int datasetLen = dataset.Count;
                    foreach (Tuple<double, double, double> point in dataset)
                    {
                        double distance = 1;
                        double distance1 = 0;
                        double distance2 = 0;
                        double baseFluorescence = 0;
                        double y = 0;

                        y = point.Item2;

                        // With fewer than two points the loop never runs, and break keeps only the
                        // first bracketing segment.
                        for (int s = 1; s < datasetLen; s++)
                        {
                            // Brackets are strict, so a temperature exactly equal to a shifted
                            // temperature, or outside the shifted range, keeps its original
                            // fluorescence.
                            if (point.Item1 < dataset[s].Item3 && point.Item1 > dataset[s - 1].Item3)
                            {
                                distance = dataset[s].Item3 - dataset[s - 1].Item3;
                                // Both branches compute the same straight line between the two
                                // points, anchored at the endpoint with the lower fluorescence so
                                // that distance2 is never negative.
                                if (dataset[s - 1].Item2 > dataset[s].Item2)
                                {
                                    distance1 = dataset[s].Item3 - point.Item1;
                                    baseFluorescence = dataset[s].Item2;
                                    distance2 = dataset[s - 1].Item2 - dataset[s].Item2;
                                }
                                else
                                {
                                    distance1 = point.Item1 - dataset[s - 1].Item3;
                                    baseFluorescence = dataset[s - 1].Item2;
                                    distance2 = dataset[s].Item2 - dataset[s - 1].Item2;
                                }

                                // Linear interpolation between the two bracketing points. Example:
                                // shifted temperatures 60 and 61, fluorescence 100 then 80,
                                // temperature 60.25: distance 1, distance1 = 61 - 60.25 = 0.75, y
                                // = 20 * 0.75 + 80 = 95.
                                y = (distance2 * (distance1 / distance)) + baseFluorescence;
                                break;
                            }
                        }
                        // Item3 now holds the interpolated fluorescence in place of the shifted
                        // temperature.
                        Tuple<double, double, double> interpolatedPoint = new Tuple<double, double, double>(point.Item1, point.Item2, y);
                        datasetOut.Add(interpolatedPoint);
                    }
                    // Replacing the value of an existing key leaves the key set unchanged, so the
                    // copied key list stays valid for the rest of the loop.
                    AvgData[t] = datasetOut;
                }

            }
            return 0;
        }
    }
    
}
