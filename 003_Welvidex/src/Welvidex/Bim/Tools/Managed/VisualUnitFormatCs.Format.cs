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
        public static string Format(object valueSI, int Type, bool ShowScaleName, bool ForGuidDisplay)
        {
            VisualUnitCs unit = GetVisualUnit(Type, ForGuidDisplay);
            double value = Convert.ToDouble(valueSI, CultureInfo.InvariantCulture);
            if (ShowScaleName || (unit.RealUnitType() == UnitTypeCs.eUnitLength && unit.Format() != UnitFormatCs.eDecimal))
                return unit.GetStringFromSI(value);
            return unit.FormatDecimal(value, unit.GetPrecision(), string.Empty);
        }

        public static string ScaleName(int Type, bool ForGuidDisplay)
        {
            string scaleName = string.Empty;
            GetVisualUnit(Type, ForGuidDisplay).GetScaleName(ref scaleName);
            return scaleName;
        }

        private static unsafe VisualUnitCs GetVisualUnit(int Type, bool ForGuidDisplay)
        {
            UnitManager* manager = ForGuidDisplay ? UnitManagerCs_Module.GetUnitManagerByInterface() : UnitManagerCs_Module.GetDesignCodeUnitManager();
            return new VisualUnitCs(manager->GetVisualUnit((VisualUnitType)Type));
        }
    }
}
