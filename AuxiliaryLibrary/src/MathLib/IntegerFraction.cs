namespace AuxiliaryLibrary.MathLib
{
	using System;
	using System.Globalization;

	/// <summary>
	/// A number kept as a signed integer part and a fraction in hundredths (0-99), the form in
	/// which the loggers send and take values.
	/// </summary>
	[Serializable]
	public class IntegerFraction
	{
		private short _IntegerPart;
		private ushort _FractionalPartBaseMinus2;
		private bool Negative;

		public IntegerFraction()
		{
		}

		public IntegerFraction(int IntegerPart, int FractionalPartBaseMinus2)
		{
			if (IntegerPart < short.MinValue || IntegerPart > short.MaxValue)
				throw new ArgumentOutOfRangeException("IntegerPart");
			if (FractionalPartBaseMinus2 < 0 || FractionalPartBaseMinus2 > 99)
				throw new ArgumentOutOfRangeException("FractionalPartBaseMinus2");
			_IntegerPart = (short)IntegerPart;
			_FractionalPartBaseMinus2 = (ushort)FractionalPartBaseMinus2;
		}

		public IntegerFraction(double Value)
		{
			Negative = Value < 0;
			double magnitude = Math.Round(Math.Abs(Value), 2, MidpointRounding.AwayFromZero);
			double whole = Math.Floor(magnitude);
			if (whole > short.MaxValue)
				throw new ArgumentOutOfRangeException("Value");
			_IntegerPart = (short)(Negative ? -whole : whole);
			_FractionalPartBaseMinus2 = (ushort)Math.Round((magnitude - whole) * 100);
		}

		public short IntegerPart
		{
			get { return _IntegerPart; }
			set { _IntegerPart = value; Negative = value < 0; }
		}

		public ushort FractionalPartBaseMinus2
		{
			get { return _FractionalPartBaseMinus2; }
			set { _FractionalPartBaseMinus2 = value; }
		}

		/// <summary>The value as a float: the fraction counts away from zero.</summary>
		public float ToFloat()
		{
			float fraction = _FractionalPartBaseMinus2 / 100f;
			return (Negative || _IntegerPart < 0) ? _IntegerPart - fraction : _IntegerPart + fraction;
		}

		public float Number
		{
			get { return ToFloat(); }
		}

		/// <summary>A fixed-point value: integer part in the bits above the low byte, hundredths in the low byte.</summary>
		public static float ConvertFromFixedPoint(uint Value)
		{
			return (float)(Value >> 8) + (Value & 0xFF) / 100f;
		}

		public static explicit operator IntegerFraction(float Value)
		{
			return new IntegerFraction(Value);
		}

		public static explicit operator IntegerFraction(double Value)
		{
			return new IntegerFraction(Value);
		}

		public static implicit operator IntegerFraction(string Value)
		{
			return new IntegerFraction(double.Parse(Value, NumberStyles.Float, CultureInfo.CurrentCulture));
		}
	}
}
