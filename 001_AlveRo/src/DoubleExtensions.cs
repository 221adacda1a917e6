using System;

namespace AlveRo;

public static class DoubleExtensions
{
	/// <summary>
	/// True when the values differ by no more than rounding noise: a billionth of the larger
	/// magnitude, at least of 1. Two NaN values count as equal.
	/// </summary>
	public static bool AlmostEquals(double a, double b)
	{
		return a.Equals(b) || Math.Abs(a - b) <= 1e-9 * Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
	}
}
