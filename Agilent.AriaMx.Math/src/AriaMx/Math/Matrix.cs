using System;

namespace Agilent.AriaMx.Math
{
    /// <summary>
    /// Class to handle Matrix
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// Gets or sets the matrix data.
        /// </summary>
        public double[,] Data { get; private set; }

        /// <summary>
        /// Gets or sets the Rows of the matrix.
        /// </summary>
        public int Rows { get; private set; }

        /// <summary>
        /// Gets or sets the Columns of the matrix.
        /// </summary>
        public int Columns { get; private set; }

        /// <summary>
        /// Initializes a new instance of the Matrix class.
        /// </summary>
        /// <param name="rows">Matrix Row</param>
        /// <param name="columns">Matrix Column</param>
        public Matrix(int rows, int columns)
        {
            // For nonpositive sizes the matrix is left with null Data and zero Rows and Columns,
            // which Transpose and Multiply reject.
            if (rows > 0 && columns > 0)
            {
                Rows = rows;
                Columns = columns;
                Data = new double[rows, columns];
            }
        }

        /// <summary>
        /// Transpose the current matrix.
        /// </summary>
        /// <returns>The transposed matrix.</returns>
        public Matrix Transpose()
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Matrix data is not present.");
            }

            // Rows and columns swap, so a 2x3 matrix yields a 3x2 result with element [c, r] taken
            // from [r, c].
            Matrix transposeMatrix = new Matrix(Columns, Rows);
            double[,] transposeData = transposeMatrix.Data;

            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    transposeData[col, row] = Data[row, col];
                }
            }

            return transposeMatrix;
        }

        /// <summary>
        /// Gets the identity matrix of given dimension.
        /// </summary>
        /// <param name="dimension">Dimension of the identity matrix.</param>
        /// <returns>The identity matrix.</returns>
        public static Matrix Identity(int dimension)
        {
            Matrix identityMatrix = new Matrix(dimension, dimension);
            double[,] identityData = identityMatrix.Data;

            for (int i = 0; i < dimension; i++)
            {
                identityData[i, i] = 1;
            }

            return identityMatrix;
        }

        /// <summary>
        /// Multiply the current matrix with the specified matrix
        /// </summary>
        /// <param name="multiplierMatrix">matrix to multiply with</param>
        /// <returns>The multiplied matrix.</returns>
        public Matrix Multiply(Matrix multiplierMatrix)
        {
            if (Data == null)
            {
                throw new InvalidOperationException("Matrix data is not present.");
            }

            // Columns of this matrix must match rows of the multiplier; an m x n times n x p
            // product gives an m x p result.
            if (multiplierMatrix.Rows != this.Columns)
            {
                throw new ArgumentException("Matrix inner dimensions must agree.");
            }

            int multipliedMatrixColumns = multiplierMatrix.Columns;
            Matrix multipliedMatrix = new Matrix(this.Rows, multipliedMatrixColumns);
            double[,] multipliedData = multipliedMatrix.Data;

            double sum = 0;
            for (int col = 0; col < multipliedMatrixColumns; col++)
            {
                for (int row = 0; row < this.Rows; row++)
                {
                    sum = 0;
                    // Each result element is the dot product of a row of this matrix with a column
                    // of the multiplier.
                    for (int innerDim = 0; innerDim < this.Columns; innerDim++)
                    {
                        sum += this.Data[row, innerDim] * multiplierMatrix.Data[innerDim, col];
                    }

                    multipliedData[row, col] = sum;
                }
            }

            return multipliedMatrix;
        }

        /// <summary>
        /// Calculate the inverse of the matrix using Gauss-Jordan Elimination Method.
        /// </summary>
        /// <returns>Calculated inverse matrix.</returns>
        public Matrix Inverse()
        {
            // Inverts in place on a copy so the source matrix is left unchanged; the algorithm
            // assumes a square matrix.
            Matrix inverseMatrix = new Matrix(this.Rows, this.Columns);
            double[,] inverseMatrixData = (double[,])this.Data.Clone();

            double pivot;
            int[] pivotRows = new int[this.Rows];

            // As this is "Gauss-Jordan" method the rows of the 'left' matrix will only be equal
            // to the number of columns, so we only iterate over the number of rows of the 'left'
            // matrix and the left matrix will have same number of rows as that of inputMatrix
            for (int i = 0; i < this.Rows; i++)
            {
                // Consider the element at the matrix position (i, i) as the pivot position and save
                // it's value in a temporary variable. Substitute the element at position (i, i) with
                // constant 1.
                // A zero pivot first swaps in the row with the largest magnitude in column i (from
                // row i down), recording the swap so the columns can be restored afterwards. A
                // non-zero pivot is kept, so matrices that need no swap give the same result.
                int pivotRow = i;
                if (inverseMatrixData[i, i] == 0)
                {
                    for (int r = i + 1; r < this.Rows; r++)
                    {
                        if (System.Math.Abs(inverseMatrixData[r, i]) > System.Math.Abs(inverseMatrixData[pivotRow, i]))
                        {
                            pivotRow = r;
                        }
                    }
                }

                pivotRows[i] = pivotRow;
                if (pivotRow != i)
                {
                    for (int k = 0; k < this.Columns; k++)
                    {
                        double temp = inverseMatrixData[i, k];
                        inverseMatrixData[i, k] = inverseMatrixData[pivotRow, k];
                        inverseMatrixData[pivotRow, k] = temp;
                    }
                }

                pivot = inverseMatrixData[i, i];
                // Storing 1 here before the division makes the pivot position receive 1/pivot,
                // which is how this compact form builds the inverse without a separate identity
                // matrix.
                inverseMatrixData[i, i] = 1;

                // Divide the R(i) row with "pivot" value, so that we can create all 0's in the current
                // column of the matrix (create system of linear linearEquation by performing
                // row opertions).
                for (int j = 0; j < this.Columns; j++)
                {
                    inverseMatrixData[i, j] = inverseMatrixData[i, j] / pivot;
                }

                // Subtract each element of the row R(i) after multiplying each element with the constant
                // "(inverseMatrixData[j, i])" with the corresponding matrix element of the R(j) row in the matrix.
                // The row operation on row R(j) is R(i) - X * R(j) and then store the result in R(j).
                // The row operation needs to be performed with all the rows except for the pivot row because,
                // all the elements in the column of the pivot position needs to be 0, except for the element
                // that is at the pivot position that will be a constant 1.
                for (int j = 0; j < this.Columns; j++)
                {
                    if (j != i)
                    {
                        pivot = inverseMatrixData[j, i];
                        // Setting the column entry to zero before the row update leaves that
                        // position holding minus the factor times the pivot row value, the
                        // matching inverse entry.
                        inverseMatrixData[j, i] = 0;

                        for (int k = 0; k < this.Columns; k++)
                        {
                            inverseMatrixData[j, k] = inverseMatrixData[j, k] - pivot * inverseMatrixData[i, k];
                        }
                    }
                }
            }

            // Undo the row interchanges by swapping the matching columns in reverse order.
            for (int i = this.Rows - 1; i >= 0; i--)
            {
                if (pivotRows[i] != i)
                {
                    for (int r = 0; r < this.Rows; r++)
                    {
                        double temp = inverseMatrixData[r, i];
                        inverseMatrixData[r, i] = inverseMatrixData[r, pivotRows[i]];
                        inverseMatrixData[r, pivotRows[i]] = temp;
                    }
                }
            }

            inverseMatrix.Data = inverseMatrixData;
            return inverseMatrix;
        }
    }
}
