/*
 * Converts values between SI and display units and turns SI lengths into imperial text, working
 * through native Unit and std.wstring pointers and handing every string back through AssignString.
 * A slope scale is treated specially: the SI value is an angle, shown as a percentage through tan
 * and read back through atan. The feet-and-inch formatters split the metre value into whole feet,
 * whole inches and either decimal or power-of-two fractional inches, carrying any rounding up into
 * the next unit. Text is parsed by checking and stripping foot and inch marks or by splitting a
 * single fraction. The protection helpers store a WelvidexInfo pointer at the location returned by
 * bkv() and pass that same value to the query helpers.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Welvidex.Bim.Tools.Native;
using Welvidex.Protection.Native;

partial class Module1
{
    /// <summary>
    /// The C runtime's atan, tan and fabs are bound with cdecl so the slope conversions below can
    /// call them directly.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "atan")]
    internal static extern double atan([In] double x);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "tan", SetLastError = true)]
    internal static extern double tan([In] double x);

    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "fabs", SetLastError = true)]
    internal static extern double fabs([In] double x);

    /// <summary>
    /// Reads the first four bytes of the native Unit as an int and casts that to UnitType.
    /// </summary>
    internal unsafe static UnitType GetUnitType([In] Unit* _This) => (UnitType)(*(int*)_This);

    internal unsafe static void ConvertFromSI(
      [In] Unit* _This,
      [Out] double* dfValue,
      [In] double* dfMetricsFactor)
    {
        // A factor within 0.001 of SlopeFactor selects the slope case, where the SI angle in
        // radians becomes a percentage; for example, an angle whose tangent is 0.05 gives 5. Any
        // other factor is a plain multiplication.
        if (Module1.fabs(*dfMetricsFactor - UnitScales.SlopeFactor) < 1.0 / 1000.0)
            *dfValue = Module1.tan(*dfValue) * 100.0;
        else
            *dfValue *= *dfMetricsFactor;
    }

    internal unsafe static void ConvertToSI(
      [In] Unit* _This,
      [Out] double* dfValue,
      [In] double* dfMetricsFactor)
    {
        // This is the inverse of ConvertFromSI: a slope of 5 percent becomes atan(0.05), about
        // 0.04996 radians, and any other factor divides.
        if (Module1.fabs(*dfMetricsFactor - UnitScales.SlopeFactor) < 1.0 / 1000.0)
            *dfValue = Module1.atan(*dfValue / 100.0);
        else
            *dfValue /= *dfMetricsFactor;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ParseImperialText(
      [In] Unit* _This,
      [In] std.wstring* strText,
      [In] int nPrecision,
      [Out] double* dfValueSI,
      [Out] std.wstring* strTextVisualisation)
    {
        // This and ParseImperialDecimalText differ only in the UnitFormat they pass to
        // ParseImperialInFormat.
        return Module1.ParseImperialInFormat(_This, strText, nPrecision, dfValueSI, strTextVisualisation, UnitFormat.Imperial);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ParseImperialDecimalText(
      [In] Unit* _This,
      [In] std.wstring* strText,
      [In] int nPrecision,
      [Out] double* dfValueSI,
      [Out] std.wstring* strTextVisualisation)
    {
        return Module1.ParseImperialInFormat(_This, strText, nPrecision, dfValueSI, strTextVisualisation, UnitFormat.ImperialDecimal);
    }

    internal unsafe static void FormatFeetAndDecimalInches([In] Unit* _This, [In] double* dfValueSI, [In] int nPrecision, [In] std.wstring* strTextImperial, [MarshalAs(UnmanagedType.U1)] [In] bool bRemoveTrailingZeros)
    {
      string text = *dfValueSI < 0.0 ? "-" : string.Empty;
      // Metres are multiplied by feet per metre. For 1.7 m at precision 2, this gives 5.5774 ft,
      // so 5 feet and 0.5774 × 12 = 6.929 inches, written as 5' 6.93".
      double totalFeet = Math.Abs(*dfValueSI * 3.2808398950131235);
      int feet = (int) totalFeet;
      double inches = (totalFeet - feet) * 12.0;
      // Inches that round up to 12 at this precision become a whole foot, so the text never
      // reads 5' 12".
      if (Math.Round(inches, nPrecision) >= 12.0)
      {
        inches = 0.0;
        ++feet;
      }
      if (feet > 0)
      {
        text += $"{feet.ToString()}'";
      }
      if (inches > 0.0)
      {
        string separator = feet > 0 ? " " : "";
        text = $"{text}{separator}{inches.ToString($"F{nPrecision.ToString()}")}\"";
      }
      if (text.CompareTo("") == 0)
        text = "0'";
      // Trimming removes the inch mark, trailing zeros and then a bare separator before putting
      // the mark back, so 5' 6.50" becomes 5' 6.5" and 6.00" becomes 6".
      if (bRemoveTrailingZeros && inches > 0.0 && nPrecision > 0)
      {
        char decimalSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        text = $"{text.TrimEnd('"').TrimEnd().TrimEnd('0').TrimEnd(decimalSeparator)}\"";
      }
      Module1.AssignString(text, strTextImperial);
    }

    internal unsafe static void FormatFeetAndFractionalInches([In] Unit* _This, [In] double* dfValueSI, [In] int nPrecision, [In] std.wstring* strTextImperial)
    {
      string actualFeetAndInches = *dfValueSI >= 0.0 ? string.Empty : "-";
      double totalFeet = Math.Abs(*dfValueSI * 3.2808398950131235);
      int feet = (int) totalFeet;
      double totalInches = (totalFeet - feet) * 12.0;
      int inches = (int) totalInches;
      double fraction = totalInches - inches;
      // The precision selects a power-of-two denominator, so 4 gives sixteenths and 0 gives whole
      // inches only. For 0.5 m at precision 4, this gives 1 ft and 7.685 in, so 0.685 × 16 rounds
      // to 11 and the result is 1' 7 11/16".
      int denominator = (int) Math.Pow(2.0, nPrecision);
      int numerator = (int) Math.Round(fraction * denominator);
      int divisor = Module1.GreatestCommonDivisor(_This, numerator, denominator);
      // The fraction is reduced, so 8/16 becomes 1/2. A numerator of 0 reduces the denominator to
      // 1, but that fraction is never printed because the numerator is not positive.
      if (divisor > 1)
      {
        denominator /= divisor;
        numerator /= divisor;
      }
      // A fraction that rounds to a full inch, such as 16/16 reduced to 1/1, is carried into the
      // inches, and twelve inches are then carried into the feet.
      if (denominator == numerator)
      {
        numerator = 0;
        ++inches;
      }
      if (inches == 12)
      {
        inches = 0;
        ++feet;
      }
      if (feet > 0)
      {
        actualFeetAndInches += $"{feet.ToString()}'";
      }
      if (inches > 0)
      {
        string separator = feet > 0 ? " " : "";
        actualFeetAndInches += $"{separator}{inches.ToString()}";
      }
      if (nPrecision > 0 && numerator > 0)
      {
        // The fraction follows a space whenever feet or inches precede it, so a value with no
        // whole inches reads 1' 1/2".
        string separator = feet <= 0 && inches <= 0 ? "" : " ";
        actualFeetAndInches += $"{separator}{numerator.ToString()}/{denominator.ToString()}\"";
      }
      else if (inches > 0)
      {
        actualFeetAndInches += "\"";
      }
      // A negative value that rounds to zero has only its sign and reads as zero too.
      if (actualFeetAndInches.Equals(string.Empty) || actualFeetAndInches.Equals("-"))
        actualFeetAndInches = "0'";
      Module1.AssignString(actualFeetAndInches, strTextImperial);
    }

    internal unsafe static void FormatFractionalInches([In] Unit* _This, [In] double* dfValueSI, [In] int nPrecision, [In] std.wstring* strTextImperial)
    {
      string text = *dfValueSI < 0.0 ? "-" : string.Empty;
      // Metres are multiplied by inches per metre, and the inches are never carried into feet. For
      // 0.1 m at precision 3, this gives 3.937 in, so 0.937 × 8 rounds to 7 and the result is 3
      // 7/8".
      double totalInches = Math.Abs(*dfValueSI * 39.37007874015748);
      int inches = (int) totalInches;
      double fraction = totalInches - inches;
      int denominator = (int) Math.Pow(2.0, nPrecision);
      int numerator = (int) Math.Round(fraction * denominator);
      int divisor = Module1.GreatestCommonDivisor(_This, numerator, denominator);
      if (divisor > 1)
      {
        denominator /= divisor;
        numerator /= divisor;
      }
      if (denominator == numerator)
      {
        numerator = 0;
        ++inches;
      }
      if (inches > 0)
      {
        text += inches.ToString();
      }
      if (nPrecision > 0 && numerator > 0)
      {
        string separator = inches > 0 ? " " : "";
        text = $"{text}{separator}{numerator.ToString()}/{denominator.ToString()}\"";
      }
      else if (inches > 0)
      {
        text += "\"";
      }
      if (text.Equals(string.Empty) || text.Equals("-"))
        text = "0\"";
      Module1.AssignString(text, strTextImperial);
    }

    internal unsafe static void FormatScaledValueWithUnit([In] Unit* _This, [In] double* dfValueSI, [In] int nPrecision, [In] std.wstring* strScaleName, [In] double* dfMetricsFactor, [Out] std.wstring* strText, [In] [MarshalAs(UnmanagedType.U1)] bool bRemoveTrailingZeros)
    {
      double value = *dfValueSI * *dfMetricsFactor;
      // In the slope case, the tangent result replaces the product computed above, so the factor
      // itself is not applied.
      if (Module1.fabs(*dfMetricsFactor - UnitScales.SlopeFactor) < 1.0 / 1000.0)
        value = Module1.tan(*dfValueSI) * 100.0;
      string scaleName = "";
      Welvidex.Bim.Tools.Managed.MarshalHelperCs.ConvertStdStringToSysString(strScaleName, ref scaleName);
      string number = value.ToString($"F{nPrecision.ToString()}");
      if (bRemoveTrailingZeros && nPrecision > 0)
      {
        char decimalSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        number = number.TrimEnd().TrimEnd('0').TrimEnd(decimalSeparator);
      }
      // The scale name is appended after a single space only when it is non-empty.
      string text = string.IsNullOrEmpty(scaleName) ? number : number + " " + scaleName;
      Module1.AssignString(text, strText);
    }

    internal unsafe static void FormatScaledValue([In] Unit* _This, [In] double* dfValueSI, [In] int nPrecision, [In] double* dfMetricsFactor, [Out] std.wstring* strText, [In] [MarshalAs(UnmanagedType.U1)] bool bRemoveTrailingZeros)
    {
      double value = *dfValueSI * *dfMetricsFactor;
      string number = value.ToString($"F{nPrecision.ToString()}");
      if (bRemoveTrailingZeros && nPrecision > 0)
      {
        char decimalSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        number = number.TrimEnd().TrimEnd('0').TrimEnd(decimalSeparator);
      }
      Module1.AssignString(number, strText);
    }

    /// <summary>
    /// This is Euclid's algorithm: (12, 16) goes to (16, 12), (12, 4) and (4, 0), which returns 4.
    /// With a zero numerator, the result is the denominator.
    /// </summary>
    internal unsafe static int GreatestCommonDivisor([In] Unit* _This, [In] int numerator, [In] int denominator) => denominator != 0 ? Module1.GreatestCommonDivisor(_This, denominator, numerator % denominator) : numerator;

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool CheckAndRemoveFeetAndInchesChars(std.wstring* strText, [Out] bool* bContainsFeet)
    {
      string source = null;
      *bContainsFeet = false;
      source = string.Empty;
      Welvidex.Bim.Tools.Managed.MarshalHelperCs.ConvertStdStringToSysString(strText, ref source);
      if (string.IsNullOrWhiteSpace(source))
        return false;
      string text = source.Trim();
      int feetCount = 0;
      int inchCount = 0;
      for (int i = 0; i < text.Length; ++i)
      {
        if (text[i].Equals('"'))
          ++inchCount;
        else if (text[i].Equals('\''))
          ++feetCount;
      }
      *bContainsFeet = feetCount > 0;
      if (feetCount > 1 || inchCount > 1)
        return false;
      // An inch mark is accepted only as the last character, so 6" 5' is rejected.
      if (inchCount == 1 && !text.EndsWith("\""))
        return false;
      if (feetCount == 1)
      {
        int feetIndex = text.IndexOf("'");
        // The foot mark needs text before it, and that text must be a whole number with an
        // optional sign. This accepts -5' and rejects '6 and 5.5'.
        if (feetIndex <= 0)
          return false;
        string feetText = text.Substring(0, feetIndex).Trim();
        if (feetText.StartsWith("+") || feetText.StartsWith("-"))
          feetText = feetText.Substring(1).TrimStart();
        if (!int.TryParse(feetText, out int feet))
          return false;
      }
      // The marks are stripped so the caller gets plain numeric text, the foot mark leaving a space
      // that keeps the feet apart from the inches; bContainsFeet tells it the first number was feet.
      string plainText = text.Replace("\"", "").Replace("'", " ");
      if (string.IsNullOrWhiteSpace(plainText))
        return false;
      Module1.AssignString(plainText, strText);
      return true;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExtractNumeratorAndDenominator(string text, ref int numerator, ref int denominator)
    {
      string[] parts = null;
      if (string.IsNullOrWhiteSpace(text))
        return false;
      string trimmed = text.Trim();
      int slashCount = 0;
      for (int i = 0; i < trimmed.Length; ++i)
      {
        if (trimmed[i].Equals('/'))
          ++slashCount;
      }
      if (slashCount != 1)
        return false;
      // For 3/8, this returns numerator 3 and denominator 8. The inputs /8 and 3/ both fail, the
      // latter because removing empty entries leaves one part, and 3/0 and -1/2 fail the range
      // checks. Because int.TryParse writes its out value even when it fails, the refs can change
      // on a false result, as with 3/x.
      return trimmed.IndexOf("/") > 0 && (parts = trimmed.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)).Length == 2 && int.TryParse(parts[0], out numerator) && int.TryParse(parts[1], out denominator) && numerator >= 0 && denominator > 0;
    }

    /// <summary>
    /// The untyped pointer is reinterpreted as WelvidexInfo* and handed on to StoreProtectionInfo.
    /// </summary>
    internal unsafe static void SetProtectionInfo([In] void* pWelvidexInfo) => Module1.StoreProtectionInfo((WelvidexInfo*) pWelvidexInfo);

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsFeatureEnabled(char* strFeatureName) => Module1.bky(Module1.bkv(), strFeatureName);

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool QueryProtectionState() => Module1.bkz(Module1.bkv());

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool QueryProtectionStateSecondary() => Module1.bla(Module1.bkv());

    /// <summary>
    /// The pointer itself, not the structure it points to, is written as a 64-bit integer into the
    /// location returned by bkv().
    /// </summary>
    internal unsafe static void StoreProtectionInfo([Out][In] WelvidexInfo* pWelvidexInfo) => *(long*) Module1.bkv() = (long) pWelvidexInfo;
}
