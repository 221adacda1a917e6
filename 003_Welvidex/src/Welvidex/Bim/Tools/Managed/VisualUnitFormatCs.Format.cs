/*
 * Formats an SI value of a visual unit type as text. GetVisualUnit picks the GUI unit manager,
 * which holds the user's saved settings, or the design-code manager, which holds the defaults. It
 * wraps that manager's visual unit for the type, and Format and ScaleName both read through that
 * wrapper.
 */
using System;
using System.Globalization;
using Welvidex.Bim.Tools.Native;

namespace Welvidex.Bim.Tools.Managed
{
    /// <summary>
    /// Formats a value of a visual unit type under the GUI settings (the user's, saved) or the
    /// design-code settings (the defaults).
    /// </summary>
    public partial class VisualUnitFormatCs
    {
        public static string Format(object valueSI, int Type, bool ShowScaleName, bool ForGuiDisplay)
        {
            VisualUnitCs unit = GetVisualUnit(Type, ForGuiDisplay);
            // Conversion uses the invariant culture, so a string value is parsed with '.' as the
            // decimal separator.
            double value = Convert.ToDouble(valueSI, CultureInfo.InvariantCulture);
            // Length units in a non-decimal format, such as feet and inches, always take the
            // GetStringFromSI path, even when ShowScaleName is false.
            if (ShowScaleName || (unit.RealUnitType() == UnitTypeCs.eUnitLength && unit.Format() != UnitFormatCs.eDecimal))
                return unit.GetStringFromSI(value);
            // Otherwise the value is written with the unit's own precision and an empty string as
            // the last argument.
            return unit.FormatDecimal(value, unit.GetPrecision(), string.Empty);
        }

        public static string ScaleName(int Type, bool ForGuiDisplay)
        {
            string scaleName = string.Empty;
            GetVisualUnit(Type, ForGuiDisplay).GetScaleName(ref scaleName);
            return scaleName;
        }

        private static unsafe VisualUnitCs GetVisualUnit(int Type, bool ForGuiDisplay)
        {
            // Both managers are created lazily on first request and then shared by every later
            // call.
            UnitManager* manager = ForGuiDisplay ? UnitManagerCs_Module.GetUnitManagerByInterface() : UnitManagerCs_Module.GetDesignCodeUnitManager();
            // Type is cast without a check, and GetVisualUnit returns a null pointer for a value
            // outside 0..eSimple.
            return new VisualUnitCs(manager->GetVisualUnit((VisualUnitType)Type));
        }
    }
}
