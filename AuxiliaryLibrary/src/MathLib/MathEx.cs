namespace AuxiliaryLibrary.MathLib
{
	using System;

	/// <summary>Functions over decimal, kept in decimal precision where the series converge.</summary>
	public static class MathEx
	{
		private const int MaxIterations = 200;

		public static decimal Exp(decimal X)
		{
			if (X < 0)
				return 1m / Exp(-X);
			// e^x = (e^(x/2^k))^(2^k) with a small argument for the series.
			int halvings = 0;
			while (X > 1m)
			{
				X /= 2m;
				halvings++;
			}
			decimal term = 1m, sum = 1m;
			for (int n = 1; n < MaxIterations; n++)
			{
				term = term * X / n;
				if (term == 0m)
					break;
				sum += term;
			}
			while (halvings-- > 0)
				sum *= sum;
			return sum;
		}

		public static decimal Log(decimal X)
		{
			if (X <= 0)
				throw new ArgumentOutOfRangeException("X");
			// Newton steps on e^y = x from the double estimate.
			decimal y = (decimal)Math.Log((double)X);
			for (int i = 0; i < 10; i++)
			{
				decimal ey = Exp(y);
				decimal next = y + 2m * (X - ey) / (X + ey);
				if (next == y)
					break;
				y = next;
			}
			return y;
		}

		public static decimal Sqrt(decimal X)
		{
			if (X < 0)
				throw new ArgumentOutOfRangeException("X");
			if (X == 0)
				return 0;
			decimal r = (decimal)Math.Sqrt((double)X);
			for (int i = 0; i < 10; i++)
			{
				decimal next = (r + X / r) / 2m;
				if (next == r)
					break;
				r = next;
			}
			return r;
		}

		/// <summary>
		/// Base to the power of exponent. A whole exponent is exact; a fractional one uses
		/// exp(y ln x), and a negative base takes the real odd root (1/3 of -8 is -2).
		/// </summary>
		public static decimal Pow(decimal Base, decimal Exponent)
		{
			if (Exponent == decimal.Truncate(Exponent) && Math.Abs(Exponent) <= 1000)
			{
				decimal result = 1m;
				for (int i = 0; i < Math.Abs(Exponent); i++)
					result *= Base;
				return Exponent < 0 ? 1m / result : result;
			}
			if (Base == 0)
				return 0;
			if (Base < 0)
				return -Exp(Exponent * Log(-Base));
			return Exp(Exponent * Log(Base));
		}
	}
}
