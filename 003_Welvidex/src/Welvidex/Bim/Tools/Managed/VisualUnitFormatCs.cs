/*
 * Offers static shortcuts for formatting an SI value, or naming its scale, in two flavours, GUI
 * display and design code, by fixing the ForGuiDisplay flag passed to Format and ScaleName.
 * Overloads without ShowScaleName always show the scale name.
 */
using Welvidex.Bim.Tools.Native;
using System;

namespace Welvidex.Bim.Tools.Managed
{
    public partial class VisualUnitFormatCs : IDisposable
    {
        #region Constructor&Destructor

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Constructor&Destructor

        #region Static Methods
        public static string FormatByGui(object valueSI, int Type, bool ShowScaleName)
        {
            return Format(valueSI, Type, ShowScaleName, /* ForGuiDisplay */ true);
        }

        public static string FormatByGui(object valueSI, int Type)
        {
           return Format(valueSI, Type, /* ShowScaleName */ true, /* ForGuiDisplay */ true);
        }

        public static string FormatByDesignCode(object valueSI, int Type, bool ShowScaleName)
        {
            return Format(valueSI, Type, ShowScaleName, /* ForGuiDisplay */ false);
        }

        public static string FormatByDesignCode(object valueSI, int Type)
        {
            return Format(valueSI, Type, /* ShowScaleName */ true, /* ForGuiDisplay */ false);
        }

        /// <summary>
        /// Formats the same value twice and joins the results as design-code text, then " = ", then
        /// GUI text, so both representations of one SI value appear side by side.
        /// </summary>
        public static string FormatByDesignCodeAndGui(object valueSI, int Type)
        {
            string strDesignCode = Format(valueSI, Type, /* ShowScaleName */ true, /* ForGuiDisplay */ false);
            string strResult = Format(valueSI, Type, /* ShowScaleName */ true, /* ForGuiDisplay */ true);
            return strDesignCode + " = " + strResult;
        }

        public static string ScaleNameByGui(int Type)
        {
           return ScaleName(Type, /* ForGuiDisplay */ true);
        }

        public static string ScaleNameByDesignCode(int Type)
        {
            return ScaleName(Type, /* ForGuiDisplay */ false);
        }
        #endregion Static Methods

        #region IDisposable interface members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        #endregion IDisposable interface members
    }
}
