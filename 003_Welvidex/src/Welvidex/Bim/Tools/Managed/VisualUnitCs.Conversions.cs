using System.Globalization;
using Welvidex.Bim.Tools.Native;

namespace Welvidex.Bim.Tools.Managed
{
    /// <summary>
    /// Formatting and parsing of the visual unit's values, through Module1's formatters and its
    /// imperial parser. Without a native unit the scale is SI with no name.
    /// </summary>
    public partial class VisualUnitCs
    {
        unsafe public void GetScaleName(ref string scaleName)
        {
            // Without a native unit the scale name is empty and the factor below is 1, so values
            // pass through as SI.
            scaleName = pVisualUnit == null ? string.Empty : pVisualUnit->GetScaleName();
        }

        unsafe public void GetMetricsFactor(ref double metricsFactor)
        {
            metricsFactor = pVisualUnit == null ? 1.0 : pVisualUnit->GetMetricsFactor();
        }

        unsafe public void SI2ImperialEngineering(double valueSI, int precision, ref string strText)
        {
            std.wstring text = default;
            Module1.FormatFeetAndDecimalInches((Unit*)pVisualUnit, &valueSI, precision, &text, RemovesTrailingZeros());
            // TakeString copies the native text and then disposes it.
            strText = TakeString(&text);
        }

        unsafe public void SI2ImperialArchitectural(double valueSI, int precision, ref string strText)
        {
            std.wstring text = default;
            Module1.FormatFeetAndFractionalInches((Unit*)pVisualUnit, &valueSI, precision, &text);
            strText = TakeString(&text);
        }

        unsafe public void SI2FractionalInches(double valueSI, int precision, ref string strText)
        {
            std.wstring text = default;
            Module1.FormatFractionalInches((Unit*)pVisualUnit, &valueSI, precision, &text);
            strText = TakeString(&text);
        }

        /// <summary>The value in the unit's scale, followed by the scale name.</summary>
        public string SI2Decimal(double valueSI, int precision)
        {
            string scaleName = string.Empty;
            GetScaleName(ref scaleName);
            return FormatDecimal(valueSI, precision, scaleName);
        }

        public void SI2Decimal(double valueSI, int precision, ref string strText)
        {
            strText = SI2Decimal(valueSI, precision);
        }

        /// <summary>The value in the unit's own format and precision; imperial formats apply to lengths only.</summary>
        public string GetStringFromSI(double valueSI)
        {
            int precision = GetPrecision();
            string text = string.Empty;
            // Units other than lengths are always written in decimal, whatever their format says.
            if (RealUnitType() != UnitTypeCs.eUnitLength)
                return SI2Decimal(valueSI, precision);
            switch (Format())
            {
                case UnitFormatCs.eImperialEngineering:
                    SI2ImperialEngineering(valueSI, precision, ref text);
                    return text;
                case UnitFormatCs.eImperialArchitectural:
                    SI2ImperialArchitectural(valueSI, precision, ref text);
                    return text;
                case UnitFormatCs.eFractionalInches:
                    SI2FractionalInches(valueSI, precision, ref text);
                    return text;
                default:
                    return SI2Decimal(valueSI, precision);
            }
        }

        unsafe public bool ParseImperialEngineering(string text, int precision, ref double valueSI, ref string textImperial)
            => ParseImperial(text, precision, ref valueSI, ref textImperial, UnitFormat.ImperialDecimal);

        unsafe public bool ParseImperialArchitectural(string text, int precision, ref double valueSI, ref string textImperial)
            => ParseImperial(text, precision, ref valueSI, ref textImperial, UnitFormat.Imperial);

        unsafe public bool ParseFractionalInches(string text, int precision, ref double valueSI, ref string textImperial)
            => ParseImperial(text, precision, ref valueSI, ref textImperial, UnitFormat.FractionalInches);

        /// <summary>
        /// Reads a number in the unit's scale, with or without the scale name after it, and gives
        /// it back in SI and as read. A length also reads whole feet ("12'") through the imperial parser.
        /// </summary>
        unsafe public bool ParseDecimal(string text, ref double valueSI, ref double valueVisual)
        {
            string number = text?.Trim() ?? string.Empty;
            // Only text ending in a feet mark, such as "12'", goes to the imperial parser. Text
            // ending in an inch mark falls through to the decimal parse.
            if (RealUnitType() == UnitTypeCs.eUnitLength && number.EndsWith("'"))
            {
                string textImperial = string.Empty;
                double feetFactor = 1.0;
                // Parsed as architectural. Only the value is kept; the rewritten text is dropped.
                if (!ParseImperialArchitectural(number, GetPrecision(), ref valueSI, ref textImperial))
                    return false;
                double feetVisual = valueSI;
                GetMetricsFactor(ref feetFactor);
                // valueVisual is the SI result converted back to the unit's scale, so "12'" gives
                // 3.6576 m in SI.
                Module1.ConvertFromSI((Unit*)pVisualUnit, &feetVisual, &feetFactor);
                valueVisual = feetVisual;
                return true;
            }
            string scaleName = string.Empty;
            GetScaleName(ref scaleName);
            // The scale name is removed only when it ends the text. With a scale named "cm", both
            // "250 cm" and "250" read as 250.
            if (scaleName.Length > 0 && number.EndsWith(scaleName))
                number = number.Substring(0, number.Length - scaleName.Length).TrimEnd();
            // Uses the current culture's decimal separator. NumberStyles.Float allows a sign, an
            // exponent and surrounding spaces, but no thousands separators.
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.CurrentCulture, out double visual))
                return false;
            double value = visual;
            double factor = 1.0;
            GetMetricsFactor(ref factor);
            Module1.ConvertToSI((Unit*)pVisualUnit, &value, &factor);
            // Both outputs are set only on success, and on failure the caller's values are left as
            // they were.
            valueVisual = visual;
            valueSI = value;
            return true;
        }

        unsafe internal string FormatDecimal(double valueSI, int precision, string scaleName)
        {
            std.wstring name = default, text = default;
            name.assign(scaleName);
            double factor = 1.0;
            GetMetricsFactor(ref factor);
            Module1.FormatScaledValueWithUnit((Unit*)pVisualUnit, &valueSI, precision, &name, &factor, &text, RemovesTrailingZeros());
            // Only the name is freed here; TakeString frees the text.
            name.Dispose();
            return TakeString(&text);
        }

        unsafe private bool ParseImperial(string text, int precision, ref double valueSI, ref string textImperial, UnitFormat format)
        {
            std.wstring source = default, visual = default;
            source.assign(text);
            double value = 0.0;
            bool parsed = Module1.ParseImperialInFormat((Unit*)pVisualUnit, &source, precision, &value, &visual, format);
            // The visual text is taken even when parsing fails, so it is freed on both paths.
            source.Dispose();
            string result = TakeString(&visual);
            // On failure the ref outputs keep the caller's values.
            if (parsed)
            {
                valueSI = value;
                textImperial = result;
            }
            return parsed;
        }

        unsafe private static string TakeString(std.wstring* text)
        {
            string result = MarshalHelperCs.ConvertStdStringToSysString(text);
            text->Dispose();
            return result;
        }
    }
}
