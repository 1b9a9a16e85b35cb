namespace AuxiliaryLibrary.MathLib
{
	using System;

	public class Vector
	{
		private readonly double[] Values;

		public Vector(double[] Values)
		{
			this.Values = (double[])Values.Clone();
		}

		public int Length
		{
			get { return Values.Length; }
		}

		/// <summary>The vector as a one-column matrix.</summary>
		public static explicit operator Matrix(Vector V)
		{
			double[][] rows = new double[V.Length][];
			for (int i = 0; i < V.Length; i++)
				rows[i] = new[] { V.Values[i] };
			return new Matrix(rows);
		}
	}

	public class Matrix
	{
		private readonly double[,] Values;

		public Matrix(double[][] Rows)
		{
			RowCount = Rows.Length;
			ColumnCount = RowCount == 0 ? 0 : Rows[0].Length;
			Values = new double[RowCount, ColumnCount];
			for (int r = 0; r < RowCount; r++)
			{
				if (Rows[r].Length != ColumnCount)
					throw new ArgumentException("Rows differ in length");
				for (int c = 0; c < ColumnCount; c++)
					Values[r, c] = Rows[r][c];
			}
		}

		private Matrix(int RowCount, int ColumnCount)
		{
			this.RowCount = RowCount;
			this.ColumnCount = ColumnCount;
			Values = new double[RowCount, ColumnCount];
		}

		public int RowCount { get; private set; }

		public int ColumnCount { get; private set; }

		public double this[int Row, int Column]
		{
			get { return Values[Row, Column]; }
			set { Values[Row, Column] = value; }
		}

		/// <summary>Returns X with this * X = RightHandSide (Gaussian elimination with partial pivoting).</summary>
		public Matrix Solve(Matrix RightHandSide)
		{
			if (RowCount != ColumnCount || RightHandSide.RowCount != RowCount)
				throw new ArgumentException("The system must be square and the right-hand side must have as many rows");
			int n = RowCount, m = RightHandSide.ColumnCount;
			double[,] a = (double[,])Values.Clone();
			Matrix x = new Matrix(n, m);
			double[,] b = (double[,])RightHandSide.Values.Clone();
			for (int col = 0; col < n; col++)
			{
				int pivot = col;
				for (int r = col + 1; r < n; r++)
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
						pivot = r;
				if (Math.Abs(a[pivot, col]) < 1e-300)
					throw new InvalidOperationException("The matrix is singular");
				Swap(a, col, pivot);
				Swap(b, col, pivot);
				for (int r = col + 1; r < n; r++)
				{
					double f = a[r, col] / a[col, col];
					for (int c = col; c < n; c++)
						a[r, c] -= f * a[col, c];
					for (int c = 0; c < m; c++)
						b[r, c] -= f * b[col, c];
				}
			}
			for (int c = 0; c < m; c++)
				for (int r = n - 1; r >= 0; r--)
				{
					double sum = b[r, c];
					for (int k = r + 1; k < n; k++)
						sum -= a[r, k] * x.Values[k, c];
					x.Values[r, c] = sum / a[r, r];
				}
			return x;
		}

		private static void Swap(double[,] A, int R1, int R2)
		{
			if (R1 == R2)
				return;
			for (int c = 0; c < A.GetLength(1); c++)
			{
				double t = A[R1, c];
				A[R1, c] = A[R2, c];
				A[R2, c] = t;
			}
		}
	}
}
