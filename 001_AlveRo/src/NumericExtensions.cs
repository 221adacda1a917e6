/*
 * Clamps a comparable value into min and max; 15.Clamp(0, 10) gives 10.
 */
using System;

namespace AlveRo;

public static class NumericExtensions
{
	public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
	{
		if (val.CompareTo(min) < 0) return min;
		else if (val.CompareTo(max) > 0) return max;
		else return val;
	}
}
