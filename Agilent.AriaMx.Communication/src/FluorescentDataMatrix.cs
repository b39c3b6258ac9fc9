using System;

namespace Agilent.AriaMx.Communication {
	/// <summary>
	/// Row-major grid of 16-bit fluorescence values. For 8 rows by 12 columns, cell (1,2) is index
	/// 1*12+2 = 14.
	/// </summary>
	public  class FluorescentDataMatrix :IFluorescentDataMatrix {
		int rows;
		int cols;
		ushort[] matrix;

		public int Rows {
			get {
				return rows;
			}
		}

		public int Columns {
			get {
				return cols;
			}
		}

		/// <summary>
		/// The buffer is sized rows*cols, so a 0 for either dimension gives an empty matrix.
		/// </summary>
		public FluorescentDataMatrix(int TotalRows, int TotalCols) {
			rows = TotalRows;
			cols = TotalCols;
			matrix = new ushort[rows * cols];
		}

		/// <summary>
		/// buf may be of any length. After this call the matrix holds buf by reference, so later
		/// writes to buf show here.
		/// </summary>
		public void InitializeMatrix(ushort[] buf, int TotalRows, int TotalCols) {
			rows = TotalRows;
			cols = TotalCols;
			matrix = buf;
		}

		/// <summary>
		/// Out-of-range coordinates return 0xffff instead of throwing. That means a real reading of
		/// 0xffff cannot be told apart from an out-of-range request.
		/// </summary>
		public ushort GetAt(int row, int col) {
			if (row < 0 || row >= Rows || col < 0 || col >= Columns) {
				return 0xffff; // Not a valid Number
			}
			return matrix[row * Columns + col];
		}

		public ushort[] FluorescentValues {
			get {
				return matrix;
			}
		}

		/// <summary>
		/// This overload uses a flat index with no range check. An index outside the array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public ushort GetAt(int wellNumber) {
			return matrix[wellNumber];
		}

		public void SetFlourescentValue(int Index, ushort flourescentVal) {
			matrix[Index] = flourescentVal;
		}
	}
}
