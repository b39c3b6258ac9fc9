/*
 * Estimates first and second derivatives of a value series by fitting a low-degree polynomial over
 * a sliding window, then scores each position with three weightages to pick cycles of interest.
 * DerivativeHelper reads the window size, degree and thresholds from settings and fills a
 * DerivativeCollection when it is constructed. Its methods then walk those derivatives to find
 * peak and baseline-end cycles. The collection owns one weightage per type. ComputeWeightage fills
 * them, and WeightedEndCycle reads them by position to pick the cycle with the highest
 * second-derivative rank that is also rising.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.AriaMx.Configuration;

namespace Agilent.AriaMx.Math.Qpcr
{
    public class Derivatives : IComparable<Derivatives>
    {
        private readonly int r_index;

        public Derivatives(int index)
        {
            r_index = index;
        }

        public int Index
        {
            get
            {
                return r_index;
            }
        }

        public double FirstDerivative { get; set; }

        public double SecondDerivative { get; set; }

        /// <summary>
        /// Ordering uses the second derivative only, so entries with equal second derivatives
        /// compare as equal whatever their index.
        /// </summary>
        public int CompareTo(Derivatives other)
        {
            return this.SecondDerivative.CompareTo(other.SecondDerivative);
        }
    }

    public class DerivativeCollection
    {
        /// <summary>
        /// r_length is the construction length and bounds only the setter; a collection built with
        /// 0 and filled by AddRange rejects every set while gets still work.
        /// </summary>
        private readonly int r_length;
        private readonly List<Derivatives> r_items;

        // Initialize these in the constructor
        private readonly Dictionary<WeightageType, IWeightage> r_weightageCollection;

        public DerivativeCollection(int length)
        {
            r_length = length;
            // Each weightage receives this collection, so it reads whatever entries the collection
            // holds when Compute runs.
            r_weightageCollection = new Dictionary<WeightageType, IWeightage>()
            {
                { WeightageType.FirstDerivativeWeightage, new FirstDerivativeWeightage(this) },
                { WeightageType.SecondDerivativeWeightage, new SecondDerivativeWeightage(this) },
                { WeightageType.SlopeWeightage, new SlopeWeightage(this) },
            };

            r_items = new List<Derivatives>(length);
            // Entries are created in order, so each one's Index matches its position until the
            // list is sorted.
            for (int i = 0; i < length; i++)
            {
                r_items.Add(new Derivatives(i));
            }
        }

        public int Count
        {
            get
            {
                return r_items.Count;
            }
        }

        public List<Derivatives> Data
        {
            get { return r_items; }
        }

        public Derivatives this[int index]
        {
            get
            {
                return r_items[index];
            }

            set
            {
                if (index >= r_length)
                {
                    throw new IndexOutOfRangeException("Index is out of range");
                }

                r_items[index] = value;
            }
        }

        /// <summary>
        /// Sorts in place by ascending second derivative; List.Sort is unstable, so ties may come
        /// out in any order, and afterwards positions no longer match Index.
        /// </summary>
        public void Sort()
        {
            r_items.Sort(new DerivativeSorter());
        }

        /// <summary>
        /// AddRange copies references, so a sorted copy still shares its Derivatives objects with
        /// this collection.
        /// </summary>
        public void AddRange(List<Derivatives> source)
        {
            r_items.AddRange(source);
        }

        public IWeightage GetWeightage(WeightageType weightageType)
        {
            return r_weightageCollection[weightageType];
        }

        /// <summary>
        /// Each call runs Compute on every weightage again; the first-derivative and slope
        /// weightages append, so earlier results stay at the front of their vectors.
        /// </summary>
        public void ComputeWeightage()
        {
            if (r_weightageCollection == null)
            {
                return;
            }

            foreach (IWeightage weightage in r_weightageCollection.Values)
            {
                weightage.Compute();
            }
        }
    }

    public class DerivativeHelper
    {
        private readonly IDoubleVector r_values;
        private readonly int r_fitPoints = 6;
        private readonly int r_degree = 2;
        private readonly double r_secondDerivativeThreshold = 0.22;
        private readonly double r_secondDerivativeWeightageThreshold = 0.75;

        public DerivativeHelper(IDoubleVector values)
        {
            // A missing setting falls back to the default text, but a setting that fails to parse
            // makes TryParse leave the field at 0, not at the default.
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("DerivativeHelperFitPoints") ?? "6", out r_fitPoints);
            int.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("DerivativeHelperDegree") ?? "2", out r_degree);
            double.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("SecondDerivativeThreshold") ?? "0.22", NumberStyles.Any, CultureInfo.InvariantCulture, out r_secondDerivativeThreshold);
            double.TryParse(AriaMxConfigurationManager.Current.GetAppSetting("SecondDerivativeWeightageThreshold") ?? "0.75", NumberStyles.Any, CultureInfo.InvariantCulture, out r_secondDerivativeWeightageThreshold);

            if (values == null)
            {
                throw new ArgumentNullException("Vector cannot be null and must have valid data.");
            }

            r_values = values;
            this.Derivatives = new DerivativeCollection(values.Length);

            this.CalculateDerivatives();
        }

        public int MaxFirstDerivativeCycle { get; private set; }

        public int MinSecondDerivativeCycle { get; private set; }

        public int MaxSecondDerivativeCycle { get; private set; }

        public DerivativeCollection Derivatives { get; private set; }

        private void CalculateDerivatives()
        {
            int length = r_values.Length;
            int halfFitPoints = r_fitPoints / 2;
            // With fewer values than fit points nothing is fitted, and every derivative stays 0.
            if (length < r_fitPoints)
            {
                return;
            }

            // Cycles before the first centred window use the window starting at 0, evaluated at
            // their own offset.
            double[] polynomialCoefficients = Utility.GetPolynomialCoefficients(r_values, r_degree, r_fitPoints, 0, true);

            int i = 0;
            for (i = 0; i < halfFitPoints; i++)
            {
                this.GetDerivatives(i, i, polynomialCoefficients);
            }

            // With 6 fit points and 10 values, cycles 0–2 use the window at 0 with distance 0–2,
            // cycles 3–7 use windows starting at i − 3 with distance 3, and cycles 8–9 use the
            // window at 4 with distance 4–5.
            int totalPointsToFit = length - (r_fitPoints / 2) + 1;
            int distance = r_fitPoints / 2;
            for (i = halfFitPoints; i < totalPointsToFit; i++)
            {
                polynomialCoefficients = Utility.GetPolynomialCoefficients(r_values, r_degree, r_fitPoints, i - (r_fitPoints / 2), true);
                this.GetDerivatives(i, distance, polynomialCoefficients);
            }

            int iMinus1 = length - r_fitPoints >= 0 ? length - r_fitPoints : 0;
            polynomialCoefficients = Utility.GetPolynomialCoefficients(r_values, r_degree, r_fitPoints, iMinus1, true);
            for (int j = totalPointsToFit; j < length; j++)
            {
                distance = j - iMinus1;
                this.GetDerivatives(j, distance, polynomialCoefficients);
            }
        }

        /// <summary>
        /// Differentiates the polynomial Σ c[j]·d^j at d; for degree 2 this gives first = c1 +
        /// 2·c2·d and second = 2·c2, and Math.Pow(0, 0) being 1 keeps d = 0 correct.
        /// </summary>
        private void GetDerivatives(int cycle, int distanceToPoint, double[] polynomialCoefficients)
        {
            double firstDerivative = 0;
            double secondDerivative = 0;
            for (int j = r_degree; j > 0; j--)
            {
                firstDerivative += polynomialCoefficients[j] * j * System.Math.Pow(distanceToPoint, j - 1);
                if (j > 1)
                {
                    secondDerivative += polynomialCoefficients[j] * j * (j - 1) * System.Math.Pow(distanceToPoint, j - 2);
                }
            }

            this.Derivatives[cycle].FirstDerivative = firstDerivative;
            this.Derivatives[cycle].SecondDerivative = secondDerivative;
        }

        public void CalculateMaxMinDerivatives()
        {
            // The cycle chosen by WeightedEndCycle becomes the second-derivative cycle and the
            // start of both walks below.
            this.MaxSecondDerivativeCycle = this.WeightedEndCycle();

            int cycle = this.MaxSecondDerivativeCycle;
            double maxFirstDerivative = this.Derivatives[cycle].FirstDerivative;
            this.MaxFirstDerivativeCycle = cycle;
            double firstDerivative = 0;
            int i;
            // Walks forward while the first derivative keeps rising; if the first step does not
            // rise, MaxFirstDerivativeCycle stays at the start cycle.
            for (i = cycle + 1; i < r_values.Length; i++)
            {
                firstDerivative = this.Derivatives[i].FirstDerivative;
                if (!(firstDerivative > maxFirstDerivative))
                {
                    break;
                }

                this.MaxFirstDerivativeCycle = i;
                maxFirstDerivative = firstDerivative;
            }

            double minSecondDerivative = this.Derivatives[cycle].SecondDerivative;
            this.MinSecondDerivativeCycle = cycle;
            double secondDerivative = 0;
            // Walks back while each earlier cycle has a smaller but still positive second
            // derivative and a positive raw value; it never reaches cycle 0.
            for (i = cycle - 1; i > 0; i--)
            {
                secondDerivative = this.Derivatives[i].SecondDerivative;
                if ((secondDerivative < minSecondDerivative) && (secondDerivative > 0) && (r_values[i] > 0))
                {
                    this.MinSecondDerivativeCycle = i;
                    minSecondDerivative = secondDerivative;
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Recomputes the weightages on every call, then keeps cycles with a positive first
        /// derivative, a rising slope weight and a second-derivative rank above the threshold, and
        /// returns the one with the highest rank.
        /// </summary>
        public int WeightedEndCycle()
        {
            this.Derivatives.ComputeWeightage();
            double maxWeightage = -1;
            int maxWeightageCycle = -1;
            int length = r_values.Length;

            IWeightage firstDerivativeWeightage = this.Derivatives.GetWeightage(WeightageType.FirstDerivativeWeightage);
            IWeightage secondDerivativeWeightage = this.Derivatives.GetWeightage(WeightageType.SecondDerivativeWeightage);
            IWeightage slopeWeightage = this.Derivatives.GetWeightage(WeightageType.SlopeWeightage);

            for (int j = 0; j < length; j++)
            {
                // With 20 cycles and a threshold of 0.75, the rank i/20 must exceed 0.75, so only
                // the four largest second derivatives can qualify.
                if (firstDerivativeWeightage[j] > 0 && secondDerivativeWeightage[j] > r_secondDerivativeWeightageThreshold && slopeWeightage[j] > 0)
                {
                    if (secondDerivativeWeightage[j] > maxWeightage)
                    {
                        maxWeightage = secondDerivativeWeightage[j];
                        maxWeightageCycle = j;
                    }
                }
            }

            // Ranks are never negative, so any qualifying cycle beats the starting −1; when none
            // qualifies, the last cycle is returned.
            if (maxWeightage >= 0)
            {
                return maxWeightageCycle;
            }

            return length - 1;
        }

        public int CalculateBaselineEndCycleBySecondDerivativeThreshold(int maxCycle)
        {
            double maxCycleSecondDerivative = 0;
            // If maxCycle is past the end, this stays zero and each ratio becomes infinite or NaN.
            if (maxCycle < r_values.Length)
            {
                maxCycleSecondDerivative = this.Derivatives[maxCycle].SecondDerivative;
            }

            double currentSecondDerivative = 0;
            double currentRatio = 0;
            // Returns the first cycle, going back from maxCycle, whose second derivative is below
            // the threshold fraction of maxCycle's; with 0.22 and 1.0 at maxCycle, the first
            // earlier cycle under 0.22 is returned, and if none down to cycle 1 qualifies the
            // result is maxCycle − 4.
            for (int j = maxCycle; j > 0; j--)
            {
                currentSecondDerivative = this.Derivatives[j].SecondDerivative;
                currentRatio = currentSecondDerivative / maxCycleSecondDerivative;
                if (currentRatio < r_secondDerivativeThreshold)
                {
                    return j;
                }
            }

            return maxCycle - 4;
        }
    }

    public class DerivativeSorter : IComparer<Derivatives>
    {
        public int Compare(Derivatives x, Derivatives y)
        {
            return x.CompareTo(y);
        }
    }

    public abstract class WeightageBase : IWeightage
    {
        protected DerivativeCollection m_values;

        /// <summary>
        /// Results are indexed by cycle position and read through the indexer, so Compute must run
        /// before any lookup.
        /// </summary>
        protected readonly IDoubleVector r_weightageResult;

        public WeightageBase(DerivativeCollection derivativeValues)
        {
            // The result vector is created before Values is set, because the setter clears it.
            r_weightageResult = new DoubleVector();
            this.Values = derivativeValues;
        }

        public abstract WeightageType Type { get; }

        public DerivativeCollection Values
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Derivative collection cannot be null.");
                }

                m_values = value;
                // Setting a new collection clears old results so they are not mixed with results
                // for other data.
                this.r_weightageResult.Data.Clear();
            }
        }

        public double this[int index]
        {
            get
            {
                return this.r_weightageResult[index];
            }
        }

        public abstract void Compute();
    }

    public class FirstDerivativeWeightage : WeightageBase
    {
        public FirstDerivativeWeightage(DerivativeCollection derivativeValues)
            : base(derivativeValues)
        {
        }

        public override WeightageType Type
        {
            get
            {
                return WeightageType.FirstDerivativeWeightage;
            }
        }

        public override void Compute()
        {
            for (int i = 0; i < m_values.Count; i++)
            {
                // A first derivative of exactly zero counts as not rising and scores −1.
                r_weightageResult.Add(m_values[i].FirstDerivative > 0 ? 1 : -1);
            }
        }
    }

    public class SecondDerivativeWeightage : WeightageBase
    {
        public SecondDerivativeWeightage(DerivativeCollection derivativeValues)
            : base(derivativeValues)
        {
        }

        public override WeightageType Type
        {
            get
            {
                return WeightageType.SecondDerivativeWeightage;
            }
        }

        public override void Compute()
        {
            // Copies and sorts the entries ascending, then gives each one its rank divided by the
            // count, stored at its original Index; second derivatives 0.5, −1, 2 and 0.1 give
            // weights 0.5, 0, 0.75 and 0.25.
            DerivativeCollection sortedCollection = new DerivativeCollection(0);
            sortedCollection.AddRange(m_values.Data);
            sortedCollection.Sort();

            double denominator = m_values.Count;
            double val;
            for (int i = 0; i < m_values.Count; i++)
            {
                // The largest second derivative gets (count − 1)/count, never 1.
                val = i / denominator;
                r_weightageResult.SetDataAt(sortedCollection[i].Index, val);
            }
        }
    }

    public class SlopeWeightage : WeightageBase
    {
        public SlopeWeightage(DerivativeCollection derivativeValues)
            : base(derivativeValues)
        {
        }

        public override WeightageType Type
        {
            get
            {
                return WeightageType.SlopeWeightage;
            }
        }

        public override void Compute()
        {
            // A cycle scores 1 when the first derivative does not fall across it and the next
            // three cycles, and −1 otherwise; with 10 cycles, cycles 0–5 get ±1 and 6–9 get 0.
            int slopeRange = 4;
            int count = m_values.Count;
            int tillIndexAsArithmatic = count - slopeRange;
            double value = 1;
            int i, j;
            for (i = 0; i < tillIndexAsArithmatic; i++)
            {
                value = 1;
                for (j = i + 1; j < i + slopeRange; j++)
                {
                    if (m_values[j].FirstDerivative < m_values[j - 1].FirstDerivative)
                    {
                        value = -1;
                        break;
                    }
                }

                r_weightageResult.Add(value);
            }

            // The last four cycles, or all cycles when there are fewer than four, get 0 because a
            // full window does not fit.
            for (i = tillIndexAsArithmatic; i < count; i++)
            {
                r_weightageResult.Add(0);
            }
        }
    }
}
