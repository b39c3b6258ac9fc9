/*
 * Tests the melt-curve peak interpolation and the per-well temperature offset correction on small
 * hand-built curves. Peaks are checked against a parabola whose vertex is known exactly. Offsets
 * are checked by tracing linear interpolation between measured points. Two tests write a
 * calibration file into the working directory. They show that an offset read from that file
 * replaces the offsets passed in, and that it is parsed the same way under a comma culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.AriaMx.HRMOffest;
using Agilent.AriaMx.PeakInterpolation;
using Xunit;

namespace Program.Tests
{
    public class HrmTests
    {
        /// <summary>
        /// Melt derivative points y = 10 - (x - 80.3)^2 at x = 78.0, 78.5, ..., 82.5: the peak lies at 80.3.
        /// </summary>
        private static List<Tuple<double, double>> MadePeak()
        {
            // Ten points from 78.0 to 82.5 in steps of 0.5. The hinted peak temperature 80.5 is
            // index 5, so a seven-point window around it spans indices 2 to 8 and a five-point
            // window spans 3 to 7.
            return Enumerable.Range(0, 10).Select(i => 78.0 + 0.5 * i).Select(x => Tuple.Create(x, 10 - (x - 80.3) * (x - 80.3))).ToList();
        }

        /// <summary>
        /// Wraps one plate's raw curves and peak hints under plate key 0. Peaks are returned per
        /// curve key as a list of interpolated peak temperatures.
        /// </summary>
        private static Dictionary<int, List<double>> Interpolate(Dictionary<int, List<Tuple<double, double>>> rawData, Dictionary<int, List<Tuple<double, double>>> peaks)
        {
            var result = new Dictionary<int, Dictionary<int, List<double>>>();
            new HRMPeakInterpolation().PerformPeakInterpolation(
                new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> { { 0, rawData } },
                new Dictionary<int, Dictionary<int, List<Tuple<double, double>>>> { { 0, peaks } },
                ref result);
            return result[0];
        }

        [Fact]
        public void PeakInterpolationFindsTheVertexOfAMadePeak()
        {
            var result = Interpolate(
                new Dictionary<int, List<Tuple<double, double>>> { { 0, MadePeak() } },
                new Dictionary<int, List<Tuple<double, double>>> { { 0, new List<Tuple<double, double>> { Tuple.Create(80.5, 5.0) } } });

            // An exact parabola gives its vertex, 80.3, to nine decimal places, and only one peak
            // is kept for the one hint.
            Assert.Equal(80.3, Assert.Single(result[0]), 9);
        }

        [Fact]
        public void PeakInterpolationFallsBackToFivePointsAndDropsPeaksItCannotFit()
        {
            // Points 2 and 8 spoil the seven-point window only.
            var spoiled = MadePeak();
            // Adding 5 to the y value at index 2 and at index 8 bends only the ends of the
            // seven-point window; the five points 3 to 7 still lie on the parabola.
            spoiled[2] = Tuple.Create(spoiled[2].Item1, spoiled[2].Item2 + 5);
            spoiled[8] = Tuple.Create(spoiled[8].Item1, spoiled[8].Item2 + 5);
            // The curve alternates between 0 and 10, so no window around index 5 follows a
            // parabola.
            var zigzag = MadePeak().Select((p, i) => Tuple.Create(p.Item1, i % 2 == 0 ? 0.0 : 10.0)).ToList();

            var result = Interpolate(
                new Dictionary<int, List<Tuple<double, double>>> { { 0, spoiled }, { 1, zigzag } },
                new Dictionary<int, List<Tuple<double, double>>>
                {
                    { 0, new List<Tuple<double, double>> { Tuple.Create(80.5, 5.0), Tuple.Create(78.5, 1.0) } },
                    { 1, new List<Tuple<double, double>> { Tuple.Create(80.5, 5.0) } }
                });

            // The second hint, 78.5, is index 1. The test expects that hint dropped, along with
            // every peak of the zigzag curve, leaving an empty list.
            Assert.Equal(80.3, Assert.Single(result[0]), 9);
            Assert.Empty(result[1]);
        }

        private static List<Tuple<double, double, double>> Curve(params double[] fluorescence)
        {
            // Temperatures start at 60 and step by 1. Item3, the corrected value, starts at zero
            // for the offset code to fill.
            return fluorescence.Select((f, i) => Tuple.Create(60.0 + i, f, 0.0)).ToList();
        }

        private static Dictionary<int, Dictionary<int, List<Tuple<double, double, double>>>> Plate(params List<Tuple<double, double, double>>[] wells)
        {
            // Each well index maps to a single curve under key 0.
            return Enumerable.Range(0, wells.Length).ToDictionary(w => w, w => new Dictionary<int, List<Tuple<double, double, double>>> { { 0, wells[w] } });
        }

        [Fact]
        public void OffsetShiftsEachWellByItsOwnTemperatureOffset()
        {
            // Corrected F(t) = F(t - offset) read linearly between the measured points; a t outside the
            // shifted range keeps its fluorescence.
            var data = Plate(Curve(100, 80, 90, 70), Curve(100, 90, 80, 70));
            var offsets = new List<double> { 0.25, -0.5 };

            // A return of 0 is the expected status for a successful correction.
            Assert.Equal(0, new HRMOffset().HRMApplyFluorescenceOffset(ref offsets, ref data));

            // Well 0 is shifted by 0.25. At 61 the value is read at 60.75: 100 + 0.75 × (80 − 100)
            // = 85. At 62 it is 80 + 0.75 × 10 = 87.5. At 60 the point 59.75 lies outside the
            // curve, so the value stays 100.
            Assert.Equal(new[] { 100, 85, 87.5, 75 }, data[0][0].Select(p => Math.Round(p.Item3, 9)));
            // Well 1 is shifted by −0.5. At 60 the value is read at 60.5, the midpoint of 100 and
            // 90, giving 95. At 63 the point 63.5 is past the last point, so the value stays 70.
            Assert.Equal(new[] { 95, 85, 75, 70.0 }, data[1][0].Select(p => Math.Round(p.Item3, 9)));
            // Item2 still holds the measured fluorescence; only Item3 receives the corrected
            // values.
            Assert.Equal(new[] { 100, 80, 90, 70.0 }, data[0][0].Select(p => p.Item2));
        }

        /// <summary>
        /// The first curve's shifted temperatures of a made plate, with the calibration file holding the given text.
        /// </summary>
        private static List<double> ShiftedWithCalibrationFile(string fileText, double givenOffset)
        {
            // The offset code is expected to look for the calibration file in the working
            // directory.
            string path = Path.Combine(Environment.CurrentDirectory, "hcpCalb.txt");
            File.WriteAllText(path, fileText);
            try
            {
                var data = Plate(Curve(100, 80, 90, 70));
                var offsets = new List<double> { givenOffset };

                new HRMOffset().HRMApplyFluorescenceOffset(ref offsets, ref data);

                return data[0][0].Select(p => Math.Round(p.Item3, 9)).ToList();
            }
            finally
            {
                // Deleting the file in finally keeps a failed assertion from leaving an offset
                // behind for tests that pass offsets directly.
                File.Delete(path);
            }
        }

        [Fact]
        public void OffsetFromTheCalibrationFileWinsOverTheGivenOffsets()
        {
            // With the given offset of 5, every shifted point would fall outside 60 to 63 and the
            // curve would be unchanged. The 85, 87.5 and 75 show that the file's 0.25 was used
            // instead.
            Assert.Equal(new[] { 100, 85, 87.5, 75 }, ShiftedWithCalibrationFile("HCP calibration\nOffset Data=0.25\n", 5));
        }

        [Fact]
        public void CalibrationFileOffsetIsReadWithPointDecimalsUnderACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // A German culture uses the comma as its decimal mark, so a culture-sensitive read of
            // "0.25" would not give 0.25.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // The given offset is 0, so only a correct read of 0.25 from the file gives the
                // shifted values.
                Assert.Equal(new[] { 100, 85, 87.5, 75 }, ShiftedWithCalibrationFile("Offset Data=0.25\n", 0));
            }
            finally
            {
                // The thread's culture is put back in finally so that later tests run under their
                // usual culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
