// Replacement for the outside DotNetMatrix library used by PlaneOfBestFit.cs; written for this project.
// A dense matrix of doubles that hands its work on to MathNet.Numerics. Only the members
// PlaneOfBestFit calls are here.
using System;
using MathNet.Numerics.LinearAlgebra;

namespace DotNetMatrix
{
	public class GeneralMatrix
	{
		private readonly Matrix<double> m;

		/// <summary>A rows × cols matrix of zeros.</summary>
		public GeneralMatrix(int rows, int cols)
		{
			m = Matrix<double>.Build.Dense(rows, cols);
		}

		internal GeneralMatrix(Matrix<double> values)
		{
			m = values;
		}

		internal Matrix<double> Values {
			get { return m; }
		}

		public double GetElement(int row, int col)
		{
			return m[row, col];
		}

		public void SetElement(int row, int col, double value)
		{
			m[row, col] = value;
		}

		/// <summary>A rows × cols matrix with ones on the diagonal.</summary>
		public static GeneralMatrix Identity(int rows, int cols)
		{
			return new GeneralMatrix(Matrix<double>.Build.DenseIdentity(rows, cols));
		}

		/// <summary>A new matrix, every element times s; this one is left unchanged.</summary>
		public GeneralMatrix Multiply(double s)
		{
			return new GeneralMatrix(m.Multiply(s));
		}

		public static GeneralMatrix operator -(GeneralMatrix a, GeneralMatrix b)
		{
			return new GeneralMatrix(a.m - b.m);
		}

		/// <summary>The determinant of this square matrix: 0 when it is exactly singular.</summary>
		public double Determinant()
		{
			return m.Determinant();
		}

		/// <summary>
		/// X with this · X = B, for a square matrix: LU with partial pivoting, throwing when it is
		/// exactly singular (a zero pivot), as happens in PlaneOfBestFit when every centred x, or
		/// every z, is zero.
		/// </summary>
		public GeneralMatrix Solve(GeneralMatrix B)
		{
			var lu = m.LU();
			for (int i = 0; i < m.RowCount; i++) {
				if (lu.U[i, i] == 0.0) {
					throw new InvalidOperationException("Matrix is singular.");
				}
			}
			return new GeneralMatrix(lu.Solve(B.m));
		}

		/// <summary>Eigenvalues and eigenvectors of this square matrix.</summary>
		public EigenvalueDecomposition Eigen()
		{
			return new EigenvalueDecomposition(this);
		}
	}
}
