using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Welvidex.Bim.Tools.Managed;
using Welvidex.Bim.Tools.Native;
using Welvidex.Protection.Native;

partial class Module1
{
    /// <summary>
    /// The imperial parser: reads feet, inches and fractions of an inch ("5' 3 1/2\"", "5 3.5",
    /// "3/4\"", "-2'"), gives the value in metres and writes it back in the given format.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool ParseImperialInFormat(Unit* _This, std.wstring* strText, int nPrecision, double* dfValueSI, std.wstring* strTextVisualisation, UnitFormat format)
    {
        std.wstring text = default;
        try
        {
            text.assign(MarshalHelperCs.ConvertStdStringToSysString(strText));
            bool containsFeet;
            // Strips the feet and inch marks. containsFeet tells whether a feet mark was there,
            // which makes the first number feet in any format.
            if (!Module1.CheckAndRemoveFeetAndInchesChars(&text, &containsFeet))
                return false;
            string plain = MarshalHelperCs.ConvertStdStringToSysString(&text).Trim();
            // The sign is taken off once and applied to the whole value, so "-2' 6" is -30 inches,
            // not -24 + 6.
            bool negative = plain.StartsWith("-");
            if (negative || plain.StartsWith("+"))
                plain = plain.Substring(1);
            string[] parts = plain.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Unmarked feet come first in the feet formats when more than a fraction follows:
            // "5 3" and "5 3 1/2" start with feet, "5 1/2" is inches.
            bool feetFirst = containsFeet || (format != UnitFormat.FractionalInches && parts.Length > 1
                && !(parts.Length == 2 && parts[1].Contains('/')));
            int feet = 0;
            // NumberStyles.None allows digits only, so feet must be a whole number with no sign,
            // point or separator.
            if (feetFirst && !int.TryParse(parts[0], NumberStyles.None, CultureInfo.CurrentCulture, out feet))
                return false;
            // For example, "5' 3 1/2\"" gives (5 × 12 + 3.5) × 0.0254 = 1.6129 m. 0.0254 is the
            // exact number of metres in an inch.
            double inches = 0.0;
            int first = feetFirst ? 1 : 0;
            int count = parts.Length - first;
            // After the feet, at most two parts may remain: whole inches and then a fraction.
            if (count > 2)
                return false;
            // Whole inches before a fraction must be an integer. A decimal is read only when it is
            // the only inches part, as in "5 3.5" or "3.5".
            for (int i = first; i < parts.Length; ++i)
            {
                int numerator = 0, denominator = 1;
                bool isLast = i == parts.Length - 1;
                if (parts[i].Contains('/'))
                {
                    // A fraction is accepted only as the last part.
                    if (!isLast || !Module1.TryExtractNumeratorAndDenominator(parts[i], ref numerator, ref denominator))
                        return false;
                    inches += (double)numerator / denominator;
                }
                else if (count == 2 && !isLast && int.TryParse(parts[i], NumberStyles.None, CultureInfo.CurrentCulture, out int whole))
                    inches += whole;
                else if (count == 1 && double.TryParse(parts[i], NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out double value))
                    inches += value;
                else
                    return false;
            }
            *dfValueSI = (negative ? -1.0 : 1.0) * (feet * 12.0 + inches) * 0.0254;
            // The text shown is written again in the requested format, so input typed one way
            // comes back in that format.
            switch (format)
            {
                case UnitFormat.Imperial:
                    Module1.FormatFeetAndFractionalInches(_This, dfValueSI, nPrecision, strTextVisualisation);
                    break;
                case UnitFormat.FractionalInches:
                    Module1.FormatFractionalInches(_This, dfValueSI, nPrecision, strTextVisualisation);
                    break;
                default:
                    Module1.FormatFeetAndDecimalInches(_This, dfValueSI, nPrecision, strTextVisualisation, false);
                    break;
            }
            return true;
        }
        finally
        {
            // Runs on every early return as well, so the native copy is always freed.
            text.Dispose();
        }
    }

    /// <summary>Assigns a managed string to a native one.</summary>
    internal unsafe static void AssignString(string text, std.wstring* strText) => strText->assign(text);

    /// <summary>
    /// The slot starts zeroed. Until the host stores an object in it, the checks below see null and
    /// return false.
    /// </summary>
    private static unsafe readonly long* protectionSlot = (long*)NativeMemory.AllocZeroed(sizeof(long));

    /// <summary>The slot that holds the protection object the host handed in.</summary>
    internal unsafe static void* bkv() => protectionSlot;

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool bky(void* slot, char* strFeatureName)
    {
        // The slot holds a pointer to the host's WelvidexInfo. A null pointer gives false.
        WelvidexInfo* info = *(WelvidexInfo**)slot;
        return info != null && info->IsFeatureEnabled(strFeatureName);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool bkz(void* slot)
    {
        WelvidexInfo* info = *(WelvidexInfo**)slot;
        return info != null && info->QueryProtectionState();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool bla(void* slot)
    {
        WelvidexInfo* info = *(WelvidexInfo**)slot;
        return info != null && info->QueryProtectionStateSecondary();
    }
}
