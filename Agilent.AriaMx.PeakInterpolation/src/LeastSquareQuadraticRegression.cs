/*
 * Fits y = A·x² + B·x + C to stored (x, y) pairs by least squares and scores the fit. Pairs are
 * added with AddPoints after Clear. TermA, TermB and TermC each rebuild the power sums from the
 * list and solve the 3×3 normal equations by Cramer's rule, so the only order they need is at
 * least three added points. GetAcceptanceError compares the mean squared residual with a tolerance
 * taken from the y range.
 */
using System;
using System.Collections;

public class LeastSquareQuadraticRegression
{
    /// <summary>
    /// Kept equal to m_pointList.Count; the Term methods use it as n.
    /// </summary>
    int m_numberOfPoints;

    ArrayList m_pointList = new ArrayList();
    double[] m_pointPair = new double[2];

    public LeastSquareQuadraticRegression()
    {				
	}

    public void Clear()
    {
        m_numberOfPoints = 0;

        m_pointList.Clear();
    }

    public void AddPoints(double x, double y)
    {
        // A new array per point is needed because the list stores the reference; reusing one array
        // would make every entry the last pair added.
        m_pointPair = new double[2];
        m_numberOfPoints++;


        m_pointPair[0] = x;
        m_pointPair[1] = y;

        m_pointList.Add(m_pointPair);
    }

    public double TermA()
    {
        // Fewer than three points leave the quadratic undetermined.
        if (m_numberOfPoints < 3)
        {
            throw new InvalidOperationException("Insufficient pairs of co-ordinates");
        }

        double N, O, P, Q, R, S, T;

        N = GetSumPower4X();
        O = GetSumPower3X();
        P = GetSumPower2X();
        Q = GetSumX();
        R = GetSumPower2XY();
        S = GetSumXY();
        T = GetSumY();

        // The denominator is the determinant of [[Σx⁴,Σx³,Σx²],[Σx³,Σx²,Σx],[Σx²,Σx,n]]; the
        // numerator replaces its first column with [Σx²y,Σxy,Σy]. With fewer than three distinct x
        // values the determinant is 0, giving NaN or infinity.
        return (R * ((P * m_numberOfPoints) - (Q * Q)) - S * ((O * m_numberOfPoints) - (Q * P)) + T * ((O * Q) - (P * P))) /
            (N * ((P * m_numberOfPoints) - (Q * Q)) - O * ((O * m_numberOfPoints) - (Q * P)) + P * ((O * Q) - (P * P)));
    }

    public double TermB()
    {
        if (m_numberOfPoints < 3)
        {
            throw new InvalidOperationException("Insufficient pairs of co-ordinates");
        }

        double N, O, P, Q, R, S, T;

        N = GetSumPower4X();
        O = GetSumPower3X();
        P = GetSumPower2X();
        Q = GetSumX();
        R = GetSumPower2XY();
        S = GetSumXY();
        T = GetSumY();

        // Same determinant, with the second column replaced.
        return (N * ((S * m_numberOfPoints) - (T * Q)) - O * ((R * m_numberOfPoints) - (T * P)) + P * ((R * Q) - (S * P))) /
            (N * ((P * m_numberOfPoints) - (Q * Q)) - O * ((O * m_numberOfPoints) - (Q * P)) + P * ((O * Q) - (P * P)));
    }

    public double TermC()
    {
        if (m_numberOfPoints < 3)
        {
            throw new InvalidOperationException("Insufficient pairs of co-ordinates");
        }

        double N, O, P, Q, R, S, T;

        N = GetSumPower4X();
        O = GetSumPower3X();
        P = GetSumPower2X();
        Q = GetSumX();
        R = GetSumPower2XY();
        S = GetSumXY();
        T = GetSumY();

        // Same determinant, with the third column replaced.
        return (N * ((P * T) - (Q * S)) - O * ((O * T) - (Q * R)) + P * ((O * S) - (P * R))) /
             (N * ((P * m_numberOfPoints) - (Q * Q)) - O * ((O * m_numberOfPoints) - (Q * P)) + P * ((O * Q) - (P * P)));
    }

    /// <summary>
    /// Largest y, or 0 when the list is empty.
    /// </summary>
    public double GetMax()
    {
        bool blnFlag = true;
        double dblMax = 0;

        foreach (double[] dblPair in m_pointList)
        {
            if (blnFlag)
            {
                blnFlag = false;
                dblMax = dblPair[1];
            }
            else
            {
                if (dblPair[1] > dblMax)
                    dblMax = dblPair[1];
            }
        }

        return dblMax;
    }

    /// <summary>
    /// Smallest y, or 0 when empty.
    /// </summary>
    public double GetMin()
    {
        bool blnFlag = true;
        double dblMin = 0;

        foreach (double[] dblPair in m_pointList)
        {
            if (blnFlag)
            {
                blnFlag = false;
                dblMin = dblPair[1];
            }
            else
            {
                if (dblPair[1] < dblMin)
                    dblMin = dblPair[1];
            }
        }

        return dblMin;
    }

    /// <summary>
    /// Returns Σ(y − ŷ)² / (n·tol²), the squared ratio of RMS residual to tol; above 1 means the
    /// RMS residual exceeds tol. Example: y range 10 and tolr 0.06 give tol 0.6, and with 7 points
    /// the denominator is 2.52, so a residual sum of 1.0 scores about 0.40. If all y are equal, tol
    /// is 0 and the division yields NaN or infinity rather than throwing.
    /// </summary>
    public double GetAcceptanceError(double tolr)
    {
        double tolValue = 0;
        double minVSmValue = 0;

        double totalY = 0;
        double yMEsq = 0;

        //obtaining the tolerance value as a fraction of the Y range
        tolValue = (GetMax() - GetMin()) * tolr;

        double yE;
        foreach (double[] dblPair in m_pointList)
        {
            // Adding tol² once per point makes the denominator n·tol².
            minVSmValue += Math.Pow(tolValue, 2);
            // Each Term call rescans the list for all sums, three times per point.
            yE = TermA() * Math.Pow(dblPair[0], 2) + TermB() * dblPair[0] + TermC();
            yMEsq += Math.Pow(dblPair[1] - yE, 2);
        }

        return yMEsq / minVSmValue;
    }

    /// <summary>
    /// Each sum helper scans the whole list to build one normal-equation coefficient.
    /// </summary>
    private double GetSumX()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += dblPair[0];
        }

        return dblSum;
    }

    private double GetSumY()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += dblPair[1];
        }

        return dblSum;
    }

    private double GetSumPower2X()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += Math.Pow(dblPair[0], 2);
        }

        return dblSum;
    }

    private double GetSumPower3X()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += Math.Pow(dblPair[0], 3);
        }

        return dblSum;
    }

    private double GetSumPower4X()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += Math.Pow(dblPair[0], 4);
        }

        return dblSum;
    }

    private double GetSumXY()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += (dblPair[0] * dblPair[1]);
        }

        return dblSum;
    }

    private double GetSumPower2XY()
    {
        double dblSum = 0;
        foreach (double[] dblPair in m_pointList)
        {
            dblSum += Math.Pow(dblPair[0], 2) * dblPair[1];
        }

        return dblSum;
    }
}
