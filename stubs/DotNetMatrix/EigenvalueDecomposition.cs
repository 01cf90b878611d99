// Replacement for the outside DotNetMatrix library used by PlaneOfBestFit.cs; written for this project.
// The eigen decomposition of a square matrix, worked out by MathNet.Numerics.
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace DotNetMatrix
{
	public class EigenvalueDecomposition
	{
		private readonly double[] realEigenvalues;
		private readonly GeneralMatrix v;

		/// <summary>
		/// MathNet checks the matrix for symmetry itself. For a symmetric one the eigenvalues come
		/// in ascending order and V is orthonormal; column i of V is the eigenvector of value i,
		/// whatever the order, so a caller that searches for the smallest value and takes that
		/// column gets the right vector.
		/// </summary>
		public EigenvalueDecomposition(GeneralMatrix a)
		{
			Matrix<double> values = a.Values;
			Evd<double> evd = values.Evd();
			realEigenvalues = new double[values.RowCount];
			for (int i = 0; i < realEigenvalues.Length; i++) {
				realEigenvalues[i] = evd.EigenValues[i].Real;
			}
			v = new GeneralMatrix(evd.EigenVectors.Clone());
		}

		/// <summary>The real parts of the eigenvalues, one per column of V.</summary>
		public double[] RealEigenvalues {
			get { return realEigenvalues; }
		}

		/// <summary>The eigenvectors as columns.</summary>
		public GeneralMatrix GetV()
		{
			return v;
		}
	}
}
